using BepInEx.Logging;
using UnityEngine.InputSystem;

namespace RentaVex.Features
{
    // The keyboard's indexer throws for None and for keys past its key list, so a bad binding
    // would fail every frame. Only ever say "pressed" for keys the keyboard has.
    internal static class BoardKeys
    {
        private static bool _failureLogged;

        public static bool WasPressed(Key key)
        {
            try
            {
                if (key == Key.None) return false;
                var keyboard = Keyboard.current;
                if (keyboard == null) return false;
                // Key.None is 0 and the keyboard's key list starts at the next value, so key value
                // minus one is the list index. With 3 keys on the list, values 1 to 3 pass and 4
                // is rejected.
                int index = (int)key - 1;
                if (index < 0 || index >= keyboard.allKeys.Count) return false; // not a key this keyboard has
                var control = keyboard[key];
                return control != null && control.wasPressedThisFrame;
            }
            catch (System.Exception e)
            {
                // Only the first failure is logged, because this runs every frame and would flood
                // the log.
                if (!_failureLogged)
                {
                    _failureLogged = true;
                    Plugin.Log.LogError($"Falha ao ler a tecla {key}: {e}");
                }
                return false;
            }
        }
    }
}
