/*
 * Holds an enabled flag together with a read-only list of clipping planes.
 */
using System.Collections.Generic;

namespace DalnoLor.Utils
{
    internal class ClipPlanes
    {
        public bool Enabled { get; set; }

        public IReadOnlyList<Plane> Planes { get; set; }
    }
}
