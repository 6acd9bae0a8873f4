/*
 * Carries affected issue ids and an operation type to handlers; both are set once, and the
 * caller's list instance is kept, not copied.
 */
using System;
using Cyritor.Shared.Enums.Sync;
using System.Collections.Generic;

namespace Cyritor.Events
{
    public class UpdateIssueEventArgs : EventArgs
    {
        public List<string> IssueIds { get; }

        public OperationType OperationType { get; }

        public UpdateIssueEventArgs(List<string> issueIds, OperationType operationType)
        {
            this.IssueIds = issueIds;
            this.OperationType = operationType;
        }
    }
}
