/*
 * Two recursive folder-tree shapes: each node carries an id, a name and a list of child nodes of
 * its own type.
 */
using System.Collections.Generic;

namespace Cyritor.Shared.Folder
{
    public class FolderDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<FolderDto> ChildFolders { get; set; }
    }

    public class FolderData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<FolderData> Children { get; set; }
    }
}
