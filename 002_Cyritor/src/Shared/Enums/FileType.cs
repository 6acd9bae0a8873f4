/*
 * Enum of file kinds: Other, Image, Pdf, Dwg and Dxf. Other is the default.
 */
namespace Cyritor.Shared.Enums
{
    public enum FileType { Other, Image, Pdf, Dwg, Dxf }
}
