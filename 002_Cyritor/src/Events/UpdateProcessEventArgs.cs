/*
 * Event data that holds process ids; the constructor copies the list into an array, so later
 * changes to the list do not show here.
 */
using System;
using System.Collections.Generic;

namespace Cyritor.Events
{
    public class UpdateProcessEventArgs : EventArgs
    {
        public string[] ProcessIds { get; }

        public UpdateProcessEventArgs(List<string> processIds)
        {
            ProcessIds = processIds.ToArray();
        }
    }
}
