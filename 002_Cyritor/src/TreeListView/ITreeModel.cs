/*
 * Gives a tree view the children of any parent node and says whether a node has children.
 */
using System.Collections;

namespace Cyritor.TreeListView
{
    public interface ITreeModel
    {
        IEnumerable GetChildren(object parent);
        bool HasChildren(object parent);
    }
}
