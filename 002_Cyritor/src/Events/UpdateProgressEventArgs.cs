/*
 * Event data for progress that holds a total and a current count as unsigned integers; the
 * constructor does not check Current against Total.
 */
using System;

namespace Cyritor.Events
{
    public class UpdateProgressEventArgs : EventArgs
    {
        public UpdateProgressEventArgs(uint total, uint current)
        {
            Total = total;
            Current = current;
        }

        public uint Total { get; }
        public uint Current { get; }
    }
}
