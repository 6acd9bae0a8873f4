/*
 * Viewpoint data types: the camera kinds, a double-precision vector for world positions, a section
 * plane made of a single-precision normal and a double-precision location, and a color applied to
 * a list of component global ids.
 */
using System.Collections.Generic;
using System.Numerics;

namespace Cyritor.Shared
{
    public enum CameraType { Perspective, Orthogonal }

    /// <summary>
    /// Vector in double precision, for world coordinates.
    /// </summary>
    public struct VectorD3
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public VectorD3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Widening from float to double is exact, so this conversion can be implicit.
        /// </summary>
        public static implicit operator VectorD3(Vector3 v) => new VectorD3(v.X, v.Y, v.Z);

        /// <summary>
        /// Narrowing to float loses precision: 1234567.89 becomes 1234567.875, so a round trip
        /// through Vector3 may not give back the same coordinates.
        /// </summary>
        public static explicit operator Vector3(VectorD3 v) => new Vector3((float)v.X, (float)v.Y, (float)v.Z);
    }

    public class SectionDto
    {
        public Vector3 Normal { get; set; }
        public VectorD3 Location { get; set; }
    }

    public class ComponentsColorGroup
    {
        /// <summary>
        /// Color as "#RRGGBB" or "#RRGGBBAA".
        /// </summary>
        public string Color { get; set; }
        public List<string> ComponentGlobalIds { get; set; }

        public ComponentsColorGroup(string color, List<string> componentGlobalIds)
        {
            Color = color;
            ComponentGlobalIds = componentGlobalIds;
        }
    }
}
