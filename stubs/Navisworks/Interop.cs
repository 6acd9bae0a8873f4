// Stand-in for the Navisworks .NET API (Autodesk.Navisworks.Api.*) used by the DalnoLor plug-in; in memory, no rendering.
using System;
using System.Collections.Generic;
using Autodesk.Navisworks.Api.Interop.ComApi;

namespace Autodesk.Navisworks.Api.Interop
{
    public class LcUOptionLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public static class LcUOption
    {
        private static readonly LcUOptionSet s_root = new LcUOptionSet();

        public static LcUOptionSet GetRoot(LcUOptionLock optionLock) => s_root;
    }

    /// <summary>The host's options, e.g. "tools.clash.displaysettings.hide_other"; unset ones read false.</summary>
    public class LcUOptionSet
    {
        private readonly Dictionary<string, bool> m_booleans = new Dictionary<string, bool>();

        public bool GetBoolean(string name) => m_booleans.TryGetValue(name, out var value) && value;

        public void SetBoolean(string name, bool value) => m_booleans[name] = value;
    }
}

namespace Autodesk.Navisworks.Api.ComApi
{
    public static class ComApiBridge
    {
        public static InwOpState10 State { get; } = new InwOpState10();
    }
}

namespace Autodesk.Navisworks.Api.Interop.ComApi
{
    public enum nwEObjectType { eObjectType_nwLUnitVec3f, eObjectType_nwLPlane3f }

    public class InwOpState10
    {
        /// <summary>The active document's view.</summary>
        public InwOpView CurrentView => new InwOpView(Application.ActiveDocument.ActiveView);

        public object ObjectFactory(nwEObjectType type, object arg1, object arg2)
        {
            return type == nwEObjectType.eObjectType_nwLPlane3f ? new InwLPlane3f() : new InwLUnitVec3f();
        }
    }

    public class InwOpView
    {
        private readonly View m_view;

        internal InwOpView(View view)
        {
            m_view = view;
        }

        public InwClippingPlaneColl2 ClippingPlanes() => m_view.ClipPlanes;
    }

    public class InwClippingPlaneColl2 : List<InwOaClipPlane>
    {
        /// <summary>Adds a plane at the 1-based index.</summary>
        public void CreatePlane(int index) => Insert(index - 1, new InwOaClipPlane());
    }

    public class InwOaClipPlane
    {
        public InwLPlane3f Plane { get; set; }

        public bool Enabled { get; set; }
    }

    public class InwLUnitVec3f
    {
        internal double X { get; private set; }

        internal double Y { get; private set; }

        internal double Z { get; private set; }

        public void SetValue(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public class InwLPlane3f
    {
        internal InwLUnitVec3f Normal { get; private set; }

        internal double Distance { get; private set; }

        public void SetValue(InwLUnitVec3f normal, double distance)
        {
            Normal = normal;
            Distance = distance;
        }
    }
}
