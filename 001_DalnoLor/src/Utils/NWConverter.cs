using System;
using System.Linq;
using System.Numerics;
using Autodesk.Navisworks.Api;
using Cyritor.Shared;
using Color = Autodesk.Navisworks.Api.Color;

namespace DalnoLor.Utils
{
    /// <summary>
    /// Converts between Navisworks' values (internal units, its vectors and colours) and Cyritor's (metres, System.Numerics, hex strings).
    /// </summary>
    public static class NWConverter
    {
        private static double s_metresPerUnit = 1;

        /// <summary>
        /// Reads the document's units; FromInternal and ToInternal convert with them from then on.
        /// </summary>
        public static Units GetUnits(Document doc)
        {
            switch (doc.Units)
            {
                case Units.Centimeters: s_metresPerUnit = 0.01; break;
                case Units.Millimeters: s_metresPerUnit = 0.001; break;
                case Units.Feet: s_metresPerUnit = 0.3048; break;
                case Units.Inches: s_metresPerUnit = 0.0254; break;
                default: s_metresPerUnit = 1; break;
            }
            return doc.Units;
        }

        /// <summary>Internal units to metres.</summary>
        public static double FromInternal(double value) => value * s_metresPerUnit;

        /// <summary>Metres to internal units.</summary>
        public static double ToInternal(double value) => value / s_metresPerUnit;

        public static double Rad2Deg(double radians) => radians * 180 / Math.PI;

        public static Vector3 GetVector(UnitVector3D vector) => new Vector3((float)vector.X, (float)vector.Y, (float)vector.Z);

        public static Vector3D GetNWVector(Vector3 vector) => new Vector3D(vector.X, vector.Y, vector.Z);

        /// <summary>A point in metres to one in internal units.</summary>
        public static Point3D GetNWPoint(VectorD3 point) => new Point3D(ToInternal(point.X), ToInternal(point.Y), ToInternal(point.Z));

        /// <summary>"RRGGBB" or "RRGGBBAA" to its bytes.</summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>A Navisworks colour as "#RRGGBB".</summary>
        public static string GetEvsazoColorFromNWColor(Color color)
        {
            return "#" + string.Concat(new[] { color.R, color.G, color.B }.Select(c => ((byte)Math.Round(c * 255)).ToString("X2")));
        }
    }
}
