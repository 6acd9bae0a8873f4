/*
 * A TreeList node holding a model object, a link to its parent and the children that are already
 * built. It raises change notifications for the properties its row binds to. Changing IsExpanded
 * makes the owning list add or remove the rows below this node.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Cyritor.TreeListView
{
    /// <summary>
    /// One row of a TreeList; Tag is the model object it shows.
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        private readonly TreeList m_tree;
        private bool m_isSelected;
        private bool m_isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Tag { get; }
        public TreeNode Parent { get; }
        public List<TreeNode> Children { get; } = new List<TreeNode>();
        public bool HasChildren => Children.Count > 0;
        /// <summary>
        /// 0 for the top rows; the hidden root is -1.
        /// </summary>
        public int Level => Parent == null ? -1 : Parent.Level + 1;
        /// <summary>
        /// Each level indents 16 units, so a level-2 row is indented 32.
        /// </summary>
        public double Indent => Level * 16;

        public bool IsSelected
        {
            get => m_isSelected;
            set
            {
                m_isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsExpanded
        {
            get => m_isExpanded;
            set
            {
                // Setting the same value returns early, so the list is not asked to insert the
                // same rows twice.
                if (m_isExpanded == value)
                    return;
                m_isExpanded = value;
                // The rows are updated before listeners hear of the change.
                m_tree.SetExpanded(this);
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public TreeNode(TreeList tree, object tag, TreeNode parent)
        {
            m_tree = tree;
            Tag = tag;
            Parent = parent;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
