/*
 * Identifies a stored document version by id with discipline, building and floor keys.
 */
namespace Cyritor.Shared.PersistDto
{
    public class PersistDocumentVersionDto
    {
        public string Id { get; set; }
        public string Discipline { get; set; }
        public string Building { get; set; }
        public string Floor { get; set; }
    }
}
