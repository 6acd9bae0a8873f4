/*
 * Holds a process DTO together with descriptive text fields and import state. ImportedDate is
 * nullable, so it can stay empty whatever Imported says.
 */
using Cyritor.Shared;

namespace Cyritor.Models
{
    public class ProcessModel
    {
        public ProcessDto Process { get; set; }
        public string Model { get; set; }
        public string Discipline { get; set; }
        public string Building { get; set; }
        public string Floor { get; set; }
        public string Description { get; set; }
        public bool Imported { get; set; }
        public System.DateTime? ImportedDate { get; set; }
    }
}
