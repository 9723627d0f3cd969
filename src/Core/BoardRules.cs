/*
 * The board shows only if toggled on with no terminal or menu open; hotkeys also need chat not in
 * use.
 */
namespace RentaVex.Core
{
    public static class BoardRules
    {
        public static bool ShouldShowBoard(bool visible, bool inTerminal, bool menuOpen)
            => visible && !inTerminal && !menuOpen;

        public static bool KeysEnabled(bool typingChat, bool inTerminal, bool menuOpen)
            => !typingChat && !inTerminal && !menuOpen;
    }
}
