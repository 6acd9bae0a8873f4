/*
 * A project as listed: its id, its name and a trial-expired flag.
 */
namespace Cyritor.Shared
{
    public class ProjectDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool TrialExpired { get; set; }
    }
}
