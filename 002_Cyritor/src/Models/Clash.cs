using System;
using System.Collections;
using System.Collections.Generic;
using Cyritor.TreeListView;

namespace Cyritor.Models
{
    public class UniqueData
    {
        public string Name { get; set; }
        public Guid Guid { get; set; }
    }

    /// <summary>
    /// A clash result, or a group of them in Children.
    /// </summary>
    public class ClashResultItem
    {
        public UniqueData Data { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
        public List<ClashResultItem> Children { get; } = new List<ClashResultItem>();
    }

    public class ClashViewpoint
    {
        public string ClashName { get; set; }
        public List<Viewpoint> Viewpoints { get; set; }
        public List<Component> Components { get; set; }
    }

    /// <summary>
    /// Tree of clash results; the items of Root are the top level.
    /// </summary>
    public class ClashResultModel : ITreeModel
    {
        public ClashResultItem Root { get; } = new ClashResultItem();

        public IEnumerable GetChildren(object parent)
        {
            return ((parent as ClashResultItem) ?? Root).Children;
        }

        public bool HasChildren(object parent)
        {
            return ((ClashResultItem)parent).Children.Count > 0;
        }
    }
}
