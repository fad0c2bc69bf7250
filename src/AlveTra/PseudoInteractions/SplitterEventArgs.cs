/*
 * Signals that a splitter moved; the event data carries no values.
 */
using System;

namespace AlveTra.PseudoInteractions
{
    public delegate void SplitterEventHandler(object sender, SplitterEventArgs e);

    public class SplitterEventArgs : EventArgs
    {
    }
}
