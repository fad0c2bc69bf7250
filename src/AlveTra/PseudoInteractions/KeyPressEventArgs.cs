/*
 * Carries one typed character; KeyChar is set only in the constructor and is read-only afterwards.
 */
using System;

namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// A character typed
    /// </summary>
    public class KeyPressEventArgs : EventArgs
    {
        public KeyPressEventArgs(char keyChar)
        {
            KeyChar = keyChar;
        }

        public char KeyChar { get; private set; }
    }
}
