/*
 * Carries one result value from an import process: NewPropertyName.
 */
namespace Cyritor.Models
{
    public class ImportProcessResult
    {
        public string NewPropertyName { get; set; }
    }
}
