// Stand-in for ACadSharp and CSMath, which are not served by the NuGet registry here. It holds only
// what ClassCad.cs calls. DwgWriter writes a plain-text record of the document, not the DWG format.
using ACadSharp.Entities;
using ACadSharp.Tables;
using ACadSharp.Tables.Collections;
using CSMath;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CSMath
{
    public struct XY : IFormattable
    {
        public double X, Y;
        public XY(double x, double y) { X = x; Y = y; }
        public string ToString(string format, IFormatProvider provider) => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }

    public struct XYZ : IFormattable
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public double X, Y, Z;
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public string ToString(string format, IFormatProvider provider) => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }
}

namespace ACadSharp.Types.Units
{
    public enum UnitsType { Millimeters }
    public enum AngularDirection { CounterClockWise }
}

namespace ACadSharp
{
    public enum ACadVersion { AC1018 }

    public class Color
    {
        public short Index;
        public Color(short index) { Index = index; }
    }

    public class CadHeader
    {
        public ACadVersion Version;
        public Types.Units.UnitsType InsUnits;
        public double AngleBase;
        public Types.Units.AngularDirection AngularDirection;
        public bool WorldView, ShowModelSpace;
        public XYZ ModelSpaceInsertionBase, ModelSpaceOrigin, ModelSpaceXAxis, ModelSpaceYAxis;
        public string CodePage;
    }

    public class ModelSpace
    {
        public List<Entity> Entities = new List<Entity>();
    }

    public class CadDocument
    {
        public CadHeader Header = new CadHeader();
        public TextStylesTable TextStyles = new TextStylesTable();
        public Table<LineType> LineTypes = new Table<LineType>();
        public Table<Layer> Layers = new Table<Layer>();
        public ModelSpace ModelSpace = new ModelSpace();

        /// <summary>
        /// Only the Standard text style is added here, while ACadSharp's CreateDefaults also
        /// creates default layers, line types and other table entries.
        /// </summary>
        public void CreateDefaults() => TextStyles.Add(new TextStyle("Standard"));
    }
}

namespace ACadSharp.Tables
{
    public abstract class TableEntry
    {
        public string Name;
        protected TableEntry(string name) { Name = name; }
    }

    [Flags] public enum StyleFlags { IsShape = 1 }

    public class TextStyle : TableEntry
    {
        public double Height, LastHeight, Width;
        public string Filename, BigFontFilename;
        public StyleFlags Flags;
        public TextStyle(string name) : base(name) { }
    }

    [Flags] public enum LineTypeShapeFlags { Shape = 1 }

    public class LineType : TableEntry
    {
        public string Description;
        public List<Segment> Segments = new List<Segment>();
        public LineType(string name) : base(name) { }
        public void AddSegment(Segment segment) => Segments.Add(segment);

        public class Segment
        {
            public double Length;
            public LineTypeShapeFlags Flags;
            public int ShapeNumber;
            public TextStyle Style;
            public double Scale;
            public XY Offset;
            public double Rotation;
        }
    }

    public class Layer : TableEntry
    {
        public Color Color;
        public Layer(string name) : base(name) { }
    }
}

namespace ACadSharp.Tables.Collections
{
    /// <summary>Entries by name; a name that is not there throws KeyNotFoundException.</summary>
    public class Table<T> where T : TableEntry
    {
        internal readonly Dictionary<string, T> Entries = new Dictionary<string, T>();
        public T this[string name] => Entries[name];
        public bool Contains(string name) => Entries.ContainsKey(name);
        public bool TryGetValue(string name, out T entry) => Entries.TryGetValue(name, out entry);
        /// <summary>
        /// A duplicate name silently replaces the earlier entry in this stub, whereas ACadSharp's
        /// table Add throws when the name already exists.
        /// </summary>
        public void Add(T entry) => Entries[entry.Name] = entry;
    }

    public class TextStylesTable : Table<TextStyle> { }
}

namespace ACadSharp.Entities
{
    public abstract class Entity
    {
        /// <summary>
        /// Layer and Color start as null in this stub, unlike ACadSharp's Entity, which starts on
        /// layer 0 with color ByLayer.
        /// </summary>
        public Layer Layer;
        public Color Color;
        // The default line type follows the entity's layer.
        public LineType LineType = new LineType("ByLayer");
        public double LineTypeScale = 1;
    }

    public class Vertex2D
    {
        public XY Location;
        public Vertex2D(XY location) { Location = location; }
    }

    public class Polyline2D : Entity
    {
        public List<Vertex2D> Vertices = new List<Vertex2D>();
    }

    // ClassCad casts the XML's numbers straight to these, so the record shows them as numbers.
    public enum TextHorizontalAlignment { }
    public enum TextVerticalAlignmentType { }

    public class TextEntity : Entity
    {
        public TextStyle Style;
        public XYZ InsertPoint, AlignmentPoint;
        public double Height, Rotation;
        public string Value;
        public TextHorizontalAlignment HorizontalAlignment;
        public TextVerticalAlignmentType VerticalAlignment;
    }

    public class Circle : Entity
    {
        public XYZ Center;
        public double Radius;
    }

    public class Arc : Circle
    {
        public double StartAngle, EndAngle;
    }
}

namespace ACadSharp.IO
{
    /// <summary>Writes one line per header value, table entry and model-space entity.</summary>
    public class DwgWriter : IDisposable
    {
        private readonly string path;
        private readonly CadDocument document;

        public DwgWriter(string path, CadDocument document)
        {
            this.path = path;
            this.document = document;
        }

        public void Write()
        {
            var lines = new List<string>();
            foreach (FieldInfo field in typeof(CadHeader).GetFields())
                lines.Add("Header " + field.Name + "=" + Text(field.GetValue(document.Header)));
            IEnumerable<object> entries = document.TextStyles.Entries.Values.Cast<object>()
                .Concat(document.LineTypes.Entries.Values).Concat(document.Layers.Entries.Values)
                .Concat(document.ModelSpace.Entities);
            foreach (object entry in entries)
                lines.Add(entry.GetType().Name + " " + Fields(entry));
            File.WriteAllLines(path, lines);
        }

        // Holds no stream between calls: Write opens and closes the file itself.
        public void Dispose() { }

        private static string Fields(object value) => string.Join(" ", value.GetType()
            .GetFields(BindingFlags.Public | BindingFlags.Instance)
            .Select(field => field.Name + "=" + Text(field.GetValue(value))));

        private static string Text(object value)
        {
            switch (value)
            {
                case null: return "";
                case string text: return text;
                case TableEntry entry: return entry.Name;
                case Color color: return color.Index.ToString(CultureInfo.InvariantCulture);
                case IFormattable number: return number.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable items: return string.Join(" ", items.Cast<object>().Select(item => "(" + Fields(item) + ")"));
                default: return value.ToString();
            }
        }
    }
}
