/*
 * Event data that carries a read-only list of document version DTOs; the constructor stores the
 * given list reference as it is.
 */
using System;
using System.Collections.Generic;
using Cyritor.Shared.DocumentVersion;

namespace Cyritor.Events
{
    public class UpdateDocumentVersionEventArgs : EventArgs
    {
        public UpdateDocumentVersionEventArgs(IReadOnlyList<DocumentVersionDto> dto)
        {
            DocumentVersion = dto;
        }

        public IReadOnlyList<DocumentVersionDto> DocumentVersion { get; }
    }
}
