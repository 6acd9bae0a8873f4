/*
 * Enum of three operation kinds: Create, Update and Delete.
 */
namespace Cyritor.Shared.Enums.Sync
{
    public enum OperationType { Create, Update, Delete }
}
