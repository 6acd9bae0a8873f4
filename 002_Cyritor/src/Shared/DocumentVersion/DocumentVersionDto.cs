/*
 * One document version as the server returns it: its id, name, version number, creation time and
 * file type.
 */
using System;
using Cyritor.Shared.Enums;

namespace Cyritor.Shared.DocumentVersion
{
    public class DocumentVersionDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int VersionNumber { get; set; }
        public DateTime CreationDate { get; set; }
        public FileType FileType { get; set; }
    }
}
