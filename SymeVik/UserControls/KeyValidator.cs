using System.Windows.Input;

namespace SymeVik.UserControls
{
    /// <summary>
    /// Key groups the number pads react to. Callers unwrap Key.System and Key.ImeProcessed first.
    /// </summary>
    public static class KeyValidator
    {
        /// <summary>
        /// The digit keys of the main row (D0 to D9) and of the number pad (NumPad0 to NumPad9).
        /// </summary>
        public static bool IsNumericKey(Key key)
        {
            return (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9);
        }

        public static bool IsDeleteKey(Key key)
        {
            return key == Key.Delete;
        }

        public static bool IsBackspaceKey(Key key)
        {
            return key == Key.Back;
        }

        /// <summary>
        /// Key.Return has the same value as Key.Enter, so both Enter keys match.
        /// </summary>
        public static bool IsEnterKey(Key key)
        {
            return key == Key.Enter;
        }

        public static bool IsEscKey(Key key)
        {
            return key == Key.Escape;
        }
    }
}
