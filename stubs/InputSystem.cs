// Stand-in for the game engine's input package (namespace UnityEngine.InputSystem): a keyboard
// whose keys the host's part presses by setting wasPressedThisFrame for one frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public sealed class KeyControl
    {
        public bool wasPressedThisFrame { get; set; }
    }

    public sealed class Keyboard
    {
        // One control for each Key after None, in order.
        private readonly KeyControl[] _keys = Enum.GetValues<Key>().Skip(1).Select(_ => new KeyControl()).ToArray();

        public static Keyboard current { get; set; }

        public IReadOnlyList<KeyControl> allKeys => _keys;

        public KeyControl this[Key key] => _keys[(int)key - 1];
    }
}
