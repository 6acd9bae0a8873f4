using System.Collections.Generic;
using System.Numerics;
using Cyritor.Shared;

namespace Cyritor.Models
{
    public class Viewpoint
    {
        public string CreatingTool { get; set; }
        public CameraType CameraType { get; set; }
        public VectorD3 CameraViewpoint { get; set; }
        public Vector3 CameraDirection { get; set; }
        public Vector3 CameraUpVector { get; set; }
        /// <summary>
        /// Field of view in degrees (perspective) or view height in meters (orthogonal).
        /// </summary>
        public double CameraFactor { get; set; }
        /// <summary>
        /// True: all components are shown except VisualStates.VisbilityExceptionGlobalIds; false:
        /// only those are shown.
        /// </summary>
        public bool Visibility { get; set; }
        public VisualStatesContainer VisualStates { get; set; }
        public List<SectionDto> Sections { get; set; }
        /// <summary>
        /// Path of the snapshot image.
        /// </summary>
        public string SnapShot { get; set; }
    }

    public class VisualStatesContainer
    {
        public List<string> SelectedGlobalIds { get; set; }
        public List<ComponentsColorGroup> ColorGroups { get; set; }
        public List<string> TransparentGlobalIds { get; set; }
        public List<string> VisbilityExceptionGlobalIds { get; set; }
    }
}
