/*
 * Passes a read-only list of label descriptors to handlers, fixed once at construction.
 */
using System;
using Cyritor.Shared.Descriptors;
using System.Collections.Generic;

namespace Cyritor.Events
{
    public class UpdateTagsEventArgs : EventArgs
    {
        public IReadOnlyList<LabelDto> Tags { get; }

        public UpdateTagsEventArgs(IReadOnlyList<LabelDto> tags)
        {
            Tags = tags;
        }
    }
}
