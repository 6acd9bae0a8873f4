/*
 * Enum of four export formats: PNG, PDF, DWG and DXF.
 */
namespace Cyritor.Class
{
    public enum ExportFormat { PNG, PDF, DWG, DXF }
}
