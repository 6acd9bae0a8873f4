/*
 * Pairs a configuration name with an ExportLinkedFiles flag. It has no logic.
 */
namespace Cyritor.Models
{
    public class IfcConfigInfo
    {
        public string Name { get; set; }
        public bool ExportLinkedFiles { get; set; }
    }
}
