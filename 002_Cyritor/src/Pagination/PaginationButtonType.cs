/*
 * The kinds of pagination button: previous, an ordinary page, and next.
 */
namespace Cyritor.Pagination
{
    public enum PaginationButtonType { Prev, Normal, Next }
}
