/*
 * A user reduced to its identifier.
 */
namespace Cyritor.Shared
{
    public class UserDto
    {
        public string Id { get; set; }
    }
}
