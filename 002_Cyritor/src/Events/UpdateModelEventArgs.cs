/*
 * Hands a read-only list of model file previews to event handlers, stored as given at
 * construction.
 */
using System;
using Cyritor.Shared;
using System.Collections.Generic;

namespace Cyritor.Events
{
    public class UpdateModelEventArgs : EventArgs
    {
        public IReadOnlyList<ModelFilePreviewDto> Models { get; }
        public UpdateModelEventArgs(IReadOnlyList<ModelFilePreviewDto> models)
        {
            this.Models = models;
        }
    }
}
