// Stand-in for the Navisworks .NET API (Autodesk.Navisworks.Api.*) used by the DalnoLor plug-in; in memory, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Navisworks.Api
{
    public class Model
    {
        internal Model(ModelItem rootItem)
        {
            RootItem = rootItem;
        }

        public ModelItem RootItem { get; }
    }

    public class NativeHandle
    {
    }

    public class ModelItem : NativeHandle
    {
        private readonly List<ModelItem> m_children = new List<ModelItem>();

        internal ModelItem(string displayName, Guid instanceGuid, ModelItem parent)
        {
            DisplayName = displayName;
            InstanceGuid = instanceGuid;
            Parent = parent;
            parent?.m_children.Add(this);
        }

        public string DisplayName { get; }

        public Guid InstanceGuid { get; }

        public ModelItem Parent { get; }

        public bool IsHidden { get; internal set; }

        public ModelGeometry Geometry { get; internal set; }

        public bool HasGeometry => Geometry != null;

        public PropertyCategoryCollection PropertyCategories { get; } = new PropertyCategoryCollection();

        public ModelItemEnumerableCollection Children => new ModelItemEnumerableCollection(m_children);

        public ModelItemEnumerableCollection Descendants => new ModelItemEnumerableCollection(m_children.SelectMany(c => c.DescendantsAndSelf));

        public ModelItemEnumerableCollection DescendantsAndSelf => new ModelItemEnumerableCollection(new[] { this }.Concat(Descendants));

        /// <summary>From the parent up to the root.</summary>
        public ModelItemEnumerableCollection Ancestors => new ModelItemEnumerableCollection(Parent?.AncestorsAndSelf ?? Enumerable.Empty<ModelItem>());

        public ModelItemEnumerableCollection AncestorsAndSelf => new ModelItemEnumerableCollection(new[] { this }.Concat(Ancestors));
    }

    public class ModelItemEnumerableCollection : IEnumerable<ModelItem>
    {
        private readonly IEnumerable<ModelItem> m_items;

        internal ModelItemEnumerableCollection(IEnumerable<ModelItem> items)
        {
            m_items = items;
        }

        public IEnumerator<ModelItem> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ModelItemCollection : List<ModelItem>
    {
        /// <summary>Becomes the document's items that are neither in it, above nor below one of it.</summary>
        public void Invert(Document document)
        {
            var kept = new HashSet<ModelItem>(this.SelectMany(i => i.AncestorsAndSelf.Concat(i.Descendants)));
            var others = document.Models.RootItems.SelectMany(r => r.DescendantsAndSelf).Where(i => !kept.Contains(i)).ToList();
            Clear();
            AddRange(others);
        }
    }

    public class ModelGeometry
    {
        internal ModelGeometry(Color color)
        {
            OriginalColor = color;
            PermanentColor = color;
        }

        public Color OriginalColor { get; }

        public Color PermanentColor { get; internal set; }

        public Color ActiveColor => PermanentColor;

        public double OriginalTransparency { get; }

        public double PermanentTransparency { get; internal set; }
    }

    public class Color
    {
        public Color(double r, double g, double b)
        {
            R = r;
            G = g;
            B = b;
        }

        public double R { get; }

        public double G { get; }

        public double B { get; }

        public static Color Black => new Color(0, 0, 0);

        public static Color Red => new Color(1, 0, 0);

        public static Color Green => new Color(0, 1, 0);

        public static Color FromByteRGB(byte r, byte g, byte b) => new Color(r / 255.0, g / 255.0, b / 255.0);

        public override bool Equals(object obj) => obj is Color c && c.R == R && c.G == G && c.B == B;

        public override int GetHashCode() => (R, G, B).GetHashCode();
    }

    public class PropertyCategory
    {
        internal PropertyCategory(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public DataPropertyCollection Properties { get; } = new DataPropertyCollection();
    }

    public class PropertyCategoryCollection : List<PropertyCategory>
    {
        public PropertyCategory FindCategoryByName(string name) => Find(c => c.Name == name);
    }

    public class DataProperty
    {
        internal DataProperty(string name, string displayName, string value)
        {
            Name = name;
            DisplayName = displayName;
            Value = new VariantData(value);
        }

        public string Name { get; }

        public string DisplayName { get; }

        public VariantData Value { get; }
    }

    public class DataPropertyCollection : List<DataProperty>
    {
        public DataProperty FindPropertyByName(string name) => Find(p => p.Name == name);

        public DataProperty FindPropertyByDisplayName(string displayName) => Find(p => p.DisplayName == displayName);
    }

    public class VariantData
    {
        private readonly string m_value;

        internal VariantData(string value)
        {
            m_value = value;
        }

        public bool IsDisplayString => true;

        public string ToDisplayString() => m_value;
    }

    /// <summary>
    /// Reads the entity lines of an IFC file that start with a GlobalId, e.g.
    /// #12=IFCWALL('2O2Fr$t4X7Zf8NOew3FLOH',#5,'Wall 1',...), into one item each under the model's root.
    /// </summary>
    internal static class IfcReader
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
        private static readonly Regex s_entity = new Regex(@"^#\d+\s*=\s*(IFC\w+)\s*\(\s*'([0-9A-Za-z_$]{22})'\s*,[^,]*,\s*(?:'((?:[^']|'')*)'|\$)");

        internal static Model Read(string fileName)
        {
            var root = new ModelItem(Path.GetFileName(fileName), Guid.Empty, null);
            foreach (var line in File.ReadLines(fileName))
            {
                var match = s_entity.Match(line.Trim());
                if (!match.Success)
                {
                    continue;
                }

                var entity = match.Groups[1].Value;
                var globalId = match.Groups[2].Value;
                var name = match.Groups[3].Success ? match.Groups[3].Value.Replace("''", "'") : entity;
                var item = new ModelItem(name, ToGuid(globalId), root) { Geometry = new ModelGeometry(new Color(0.8, 0.8, 0.8)) };

                // Where a Revit-made model keeps them: the IFC GUID and the IFC class an opening is known by.
                var category = new PropertyCategory("LcRevitData_Element");
                category.Properties.Add(new DataProperty("IfcGUID", "IfcGUID", globalId));
                category.Properties.Add(new DataProperty("lcldrevit_parameter_2595", "IfcExportAs", entity));
                item.PropertyCategories.Add(category);
            }
            return new Model(root);
        }

        // The 22 digits hold the GUID's 128 bits, most significant first (the first digit only 2).
        private static Guid ToGuid(string globalId)
        {
            ulong high = 0, low = 0;
            foreach (var c in globalId)
            {
                high = (high << 6) | (low >> 58);
                low = (low << 6) | (uint)Digits.IndexOf(c);
            }
            return new Guid(high.ToString("x16") + low.ToString("x16"));
        }
    }
}
