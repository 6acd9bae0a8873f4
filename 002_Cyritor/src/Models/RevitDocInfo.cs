/*
 * Plain data that pairs a document name with an IsProject flag.
 */
using Cyritor.Shared;

namespace Cyritor.Models
{
    public class RevitDocInfo
    {
        public string Name { get; set; }
        public bool IsProject { get; set; }
    }
}
