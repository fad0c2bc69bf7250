/*
 * Mouse buttons as flags, so several held buttons can combine.
 */
using System;

namespace AlveTra.PseudoInteractions
{
    [Flags]
    public enum MouseButtons
    {
        None = 0,
        Left = 0x100000,
        Right = 0x200000,
        Middle = 0x400000
    }
}
