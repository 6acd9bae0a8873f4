/*
 * Collaborator id and display name, a role's allowed actions, and the enum of those actions.
 */
using System.Collections.Generic;

namespace Cyritor.Shared
{
    public class CollaboratorDto
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }

    public class CollaboratorRoleDefinitionDto
    {
        public List<RoleAction> AllowedActions { get; set; }
    }

    public enum RoleAction { ReadDocument, PerformDocumentCheck, Edit_Access_ExportIFC, EPM5_Option_ExportIFC }
}
