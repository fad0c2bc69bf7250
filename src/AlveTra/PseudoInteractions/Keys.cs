using System;

namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// Key codes and modifier flags, with the values of their WinForms namesakes
    /// </summary>
    [Flags]
    public enum Keys
    {
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        PageUp = 33,
        PageDown = 34,
        End = 35,
        Home = 36,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        Insert = 45,
        Delete = 46,
        E = 69,
        F3 = 114,
        F8 = 119,
        Oemplus = 187,
        Oemcomma = 188,
        OemMinus = 189,
        Shift = 0x10000,
        Control = 0x20000,
        Alt = 0x40000,
        Modifiers = unchecked((int)0xFFFF0000)
    }
}
