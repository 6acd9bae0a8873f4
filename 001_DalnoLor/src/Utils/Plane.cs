using System.Collections.Generic;
using System.Numerics;

namespace DalnoLor.Utils
{
    internal class Plane
    {
        public bool Enabled { get; set; }

        public double Distance { get; set; }

        public IReadOnlyList<double> Normal { get; set; }

        /// <summary>
        /// Get the normal vector for a section.
        /// 
        /// Note that this always returns an inverted normal, based on the
        /// normal of the viewpoint. Working the other way around means that
        /// a section does not show up for right-handed bounding boxes.
        /// </summary>
        public Vector3 GetSectionNormal()
        {
            return new Vector3(
                (float)-Normal[0], (float)-Normal[1], (float)-Normal[2]
            );
        }

        public Vector3 GetSectionLocation()
        {
            var normal = Vector3.Normalize(new Vector3(
                (float)Normal[0], (float)Normal[1], (float)Normal[2])
            );

            return new Vector3(
                (float)(Distance * normal.X),
                (float)(Distance * normal.Y),
                (float)(Distance * normal.Z)
            );
        }
    }
}
