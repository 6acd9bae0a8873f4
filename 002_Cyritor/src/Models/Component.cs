namespace Cyritor.Models
{
    /// <summary>
    /// A model component; components with the same IfcGuid are equal.
    /// </summary>
    public class Component
    {
        public string IfcGuid { get; set; }
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Component other && other.IfcGuid == IfcGuid;
        }

        public override int GetHashCode()
        {
            return IfcGuid?.GetHashCode() ?? 0;
        }
    }
}
