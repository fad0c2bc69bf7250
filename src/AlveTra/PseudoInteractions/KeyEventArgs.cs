using System;

namespace AlveTra.PseudoInteractions
{
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    /// <summary>
    /// A key pressed or released, with the modifier keys held
    /// </summary>
    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys keyData)
        {
            KeyData = keyData;
        }

        /// <summary>The key code combined with the modifier flags</summary>
        public Keys KeyData { get; private set; }
        public bool Control
        {
            get { return (KeyData & Keys.Control) == Keys.Control; }
        }
        public bool Shift
        {
            get { return (KeyData & Keys.Shift) == Keys.Shift; }
        }
        /// <summary>Set by a handler so that no KeyPress follows this key</summary>
        public bool SuppressKeyPress { get; set; }
    }
}
