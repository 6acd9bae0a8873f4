/*
 * A transfer type that carries no properties of its own.
 */
namespace Cyritor.Shared
{
    public class ProcessDto
    {
    }
}
