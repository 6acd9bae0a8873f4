/*
 * Shows a hierarchical model as a flat list view. Setting Model builds the whole node tree at once
 * from the model's GetChildren and HasChildren, and only the top-level nodes go into the row
 * collection. When a node's IsExpanded changes, the node calls SetExpanded. SetExpanded splices
 * that node's descendant rows in or out of the collection, working from row position and Level.
 * Row selection is bound two-way to each node's IsSelected.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Cyritor.TreeListView
{
    /// <summary>
    /// A ListView whose rows are the TreeNodes of Model; expanding a node inserts its children
    /// below it, collapsing removes them.
    /// </summary>
    public class TreeList : ListView
    {
        /// <summary>
        /// Any new Model value, null included, throws away all rows and nodes and rebuilds them, so
        /// expansion and selection state is lost.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(ITreeModel), typeof(TreeList), new PropertyMetadata(null, (d, e) => ((TreeList)d).CreateRows()));

        private readonly ObservableCollection<TreeNode> m_rows = new ObservableCollection<TreeNode>();

        public ITreeModel Model
        {
            get => (ITreeModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public TreeList()
        {
            ItemsSource = m_rows;
            var style = new Style(typeof(ListViewItem));
            // A node that is re-inserted after a collapse gets a new container, and the binding
            // restores its stored selection.
            style.Setters.Add(new Setter(ListBoxItem.IsSelectedProperty, new Binding(nameof(TreeNode.IsSelected)) { Mode = BindingMode.TwoWay }));
            ItemContainerStyle = style;
        }

        private void CreateRows()
        {
            m_rows.Clear();
            if (Model == null)
                return;

            // The hidden root has no Tag and no Parent; its children are the top rows.
            var root = new TreeNode(this, null, null);
            CreateChildren(root);
            root.Children.ForEach(m_rows.Add);
        }

        private void CreateChildren(TreeNode node)
        {
            foreach (var item in Model.GetChildren(node.Tag))
            {
                var child = new TreeNode(this, item, node);
                // The whole subtree is built up front, even under nodes that start collapsed, so
                // expanding never queries the model.
                if (Model.HasChildren(item))
                    CreateChildren(child);
                node.Children.Add(child);
            }
        }

        internal void SetExpanded(TreeNode node)
        {
            // A node that is not currently a row, because it sits inside a collapsed parent, is
            // skipped here; InsertRows applies its state when the parent next expands.
            var index = m_rows.IndexOf(node);
            if (index < 0)
                return;

            // Collapsing removes following rows while they are deeper than this node. For example,
            // collapsing a level-0 row at index 2 removes rows from index 3 until the next row of
            // level 0 or less.
            if (node.IsExpanded)
                InsertRows(node, index + 1);
            else
                while (index + 1 < m_rows.Count && m_rows[index + 1].Level > node.Level)
                    m_rows.RemoveAt(index + 1);
        }

        /// <summary>
        /// Inserts the children from index onward and recurses into children that are themselves
        /// expanded, then returns the index after the last inserted row so the caller continues
        /// below the nested rows.
        /// </summary>
        private int InsertRows(TreeNode node, int index)
        {
            foreach (var child in node.Children)
            {
                m_rows.Insert(index++, child);
                if (child.IsExpanded)
                    index = InsertRows(child, index);
            }
            return index;
        }
    }
}
