/*
 * Where a scroll view sits: at neither end, at the top, or at the bottom.
 */
namespace Cyritor.ViewModels
{
    public enum ScrollPosition { None, Top, Bottom }
}
