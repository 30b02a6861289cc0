/*
 * Reads a drawing description as XML text from the clipboard, turns it into an ACadSharp
 * CadDocument and saves that document as a DWG file. The write method drives the whole flow: it
 * creates the document, lets InitCaddoc set up the header, text styles, line types and one layer,
 * lets ParseXml turn line, polyline, text, circle and arc elements into model-space entities, and
 * then writes the file. ParseXml looks up "YTCPTY", "CPTYZT", "ACAD_ISO02W100" and "CPTYBP" by
 * name, so InitCaddoc must run on the same document first. Exceptions are caught and reported as a
 * false result.
 */
using ACadSharp;
using ACadSharp.Entities;
using ACadSharp.IO;
using ACadSharp.Tables;
using ACadSharp.Tables.Collections;
using CSMath;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ACadLib
{
    public class ClassCad
    {
        /// <summary>
        /// 实体写
        /// </summary>
        public unsafe Boolean write(char* filename)
        {
            // Returns true only when the clipboard holds text, ParseXml accepts it and the DWG is
            // written; every other path, including any exception, returns false.
            try
            {
                // Windows Forms clipboard access needs an STA thread; on another thread the call
                // throws, and the catch below turns that into false.
                if (Clipboard.ContainsText())
                {
                    CadDocument caddoc = new CadDocument();
                    // Must come before ParseXml, because the parser fetches layers, styles and
                    // line types that only this call creates.
                    InitCaddoc(caddoc);
                    string xmlContent = Clipboard.GetText();
                    // A rejected XML leaves no file behind, since nothing has been written yet.
                    if (!ParseXml(xmlContent, caddoc)) return false;
                    if (caddoc != null)
                    {
                        // The pointer is read as a null-terminated UTF-16 string, so the caller
                        // must pass a terminated buffer.
                        string result = new string(filename);
                        // Disposing the writer at the end of the using block closes the output
                        // stream even if Write throws.
                        using (DwgWriter writer = new DwgWriter(result, caddoc))
                        {
                            writer.Write();
                        }
                    }
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                return false;
            }

            return true;

        }


        private Boolean InitCaddoc(CadDocument caddoc)
        {
            // Any exception returns false, but the header values and tables added before the
            // failure stay in the document.
            try
            {
                caddoc.CreateDefaults();
                // AC1018 is the DWG format of AutoCAD 2004, so the file is written in that format.
                caddoc.Header.Version = ACadVersion.AC1018;
                caddoc.Header.InsUnits = ACadSharp.Types.Units.UnitsType.Millimeters;
                //Header variables 
                caddoc.Header.AngleBase = 0;
                caddoc.Header.AngularDirection = ACadSharp.Types.Units.AngularDirection.CounterClockWise;
                caddoc.Header.WorldView = true;
                caddoc.Header.ShowModelSpace = true;
                caddoc.Header.ModelSpaceInsertionBase = XYZ.Zero;
                caddoc.Header.ModelSpaceOrigin = XYZ.Zero;
                XYZ axisX = new XYZ(1, 0, 0);
                caddoc.Header.ModelSpaceXAxis = axisX;
                XYZ axisY = new XYZ(0, 1, 0);
                caddoc.Header.ModelSpaceYAxis = axisY;
                // Code page 936 is the Windows code page for Simplified Chinese, used for
                // non-Unicode strings in the saved file.
                caddoc.Header.CodePage = "ANSI_936";

                // 设置默认文字样式
                TextStylesTable textStyles = caddoc.TextStyles;
                // Checked first because the indexer would throw if CreateDefaults had not created
                // a Standard style.
                if (textStyles.Contains("Standard"))
                {
                    TextStyle defaultStyle = textStyles["Standard"];
                    defaultStyle.Filename = "Arial.ttf";
                    defaultStyle.BigFontFilename = null;
                }

                // Every text entity from ParseXml uses this style. Its height of 0 leaves the
                // height to each text, so the XML Height value applies.
                TextStyle tstyle = new TextStyle("CPTYZT");
                tstyle.Height = 0.0;
                tstyle.LastHeight = 0.0;
                tstyle.Width = 1.0;
                tstyle.Filename = "SimSun.ttf";
                tstyle.BigFontFilename = "";
                caddoc.TextStyles.Add(tstyle);

                // Shape-file style that the line type below points to for its embedded symbol.
                TextStyle tstyle1 = new TextStyle("CPTYPX");
                tstyle1.Height = 0.0;
                tstyle1.Width = 1.0;
                tstyle1.Flags = StyleFlags.IsShape;
                tstyle1.Filename = "ltypeshp.shx";

                // The repeating pattern is a 1-unit segment, shape 130 placed at zero length with
                // scale 0.5 and lifted 0.5 units, then another 1-unit segment. That makes 2 units
                // per repeat before the entity's LineTypeScale is applied. Arcs with type 1 use
                // it.
                LineType ltCpTy = new LineType("CPTYBP");
                ltCpTy.Description = "cpty line __|__|__|__|__|__|__|__|__|__|__|__";
                LineType.Segment segDash = new LineType.Segment();
                segDash.Length = 1;
                segDash.Flags = 0;
                ltCpTy.AddSegment(segDash);
                LineType.Segment shapeSegment = new LineType.Segment();
                shapeSegment.Length = 0.0;
                shapeSegment.Flags = LineTypeShapeFlags.Shape;
                shapeSegment.ShapeNumber = 130;
                shapeSegment.Style = tstyle1;
                shapeSegment.Scale = 0.5;
                shapeSegment.Offset = new XY(0, 0.5);
                shapeSegment.Rotation = 0.0;
                ltCpTy.AddSegment(shapeSegment);
                LineType.Segment gapSegment = new LineType.Segment();
                gapSegment.Length = 1;
                gapSegment.Flags = 0;
                ltCpTy.AddSegment(gapSegment);
                caddoc.LineTypes.Add(ltCpTy);

                //虚线线型
                if (caddoc.LineTypes.TryGetValue("ACAD_ISO02W100", out var xulineType))
                {
                    caddoc.LineTypes.Add(xulineType);
                }
                else
                {
                    // Built only when the defaults lack it: 12 units drawn, then a 3-unit blank
                    // (negative length), so 15 units per repeat. With LineTypeScale 0.5 this gives
                    // a 6-unit dash and a 1.5-unit gap. Lines and circles with type 6 use it.
                    LineType xuLineType = new LineType("ACAD_ISO02W100");
                    xuLineType.Description = "ISO dash __ __ __ __ __ __ __ __ __ __ __ __ __";
                    LineType.Segment dash = new LineType.Segment();
                    dash.Length = 12; // 绘制 12 个单位的实线部分
                    xuLineType.AddSegment(dash);

                    LineType.Segment space = new LineType.Segment();
                    space.Length = -3; // 绘制 3 个单位的空白部分
                    xuLineType.AddSegment(space);

                    caddoc.LineTypes.Add(xuLineType);
                }


                // All parsed entities go on this layer. ACI color 7 shows as white or black
                // depending on the background.
                Layer acallayerCpTy = new Layer("YTCPTY");
                acallayerCpTy.Color = new Color(7);
                caddoc.Layers.Add(acallayerCpTy);

            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }


        private Boolean ParseXml(String xmlContent, CadDocument caddoc)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlContent);
                // The root element must carry a "version" attribute. Numbers here and below are
                // parsed with the invariant culture, so "1.01" reads the same in every culture.
                double version = double.Parse(xmlDoc.DocumentElement.Attributes["version"].Value, CultureInfo.InvariantCulture);
                // A root version above 1.01 is rejected. A missing version attribute throws, and
                // the catch returns false.
                if (version > 1.01) return false;
                XmlNodeList childNodes = xmlDoc.DocumentElement.ChildNodes;
                // A root with no children yields false, so an empty drawing is never saved.
                if (childNodes.Count < 1) return false;
                // Elements with any other name are skipped without error.
                foreach (XmlNode shapenode in childNodes)
                {
                    if (shapenode.Name == "line" || shapenode.Name == "polyline")
                    {
                        // Vertices follow the order of the Point children. Without a Property
                        // child the defaults stay: type 0, color 256 (ByLayer), scale 1. If there
                        // are several Property children, the last one wins.
                        Polyline2D ln = new Polyline2D();
                        Int32 mainType = 0;
                        Int32 mainColor = 256;
                        double mainScale = 1;
                        foreach (XmlNode childnode in shapenode.ChildNodes)
                        {
                            if (childnode.Name == "Point")
                            {
                                var x = double.Parse(childnode.Attributes["x"].Value, CultureInfo.InvariantCulture);
                                var y = double.Parse(childnode.Attributes["y"].Value, CultureInfo.InvariantCulture);
                                XY xy = new XY(x, y);
                                ln.Vertices.Add(new Vertex2D(xy));
                            }
                            else if (childnode.Name == "Property")
                            {
                                mainType = int.Parse(childnode.Attributes["type"].Value);
                                mainColor = int.Parse(childnode.Attributes["color"].Value);
                                mainScale = double.Parse(childnode.Attributes["scale"].Value, CultureInfo.InvariantCulture);
                            }
                        }
                        // Only type 6 selects the dashed pattern; any other value keeps the
                        // entity's default line type.
                        if (mainType == 6)
                        {
                            ln.LineType = caddoc.LineTypes["ACAD_ISO02W100"];
                        }
                        // The int is cast to short without a range check, so for example 65537
                        // wraps to ACI 1.
                        Color clr1 = new Color((short)mainColor);
                        ln.Color = clr1;
                        ln.LineTypeScale = mainScale;
                        ln.Layer = caddoc.Layers["YTCPTY"];
                        caddoc.ModelSpace.Entities.Add(ln);
                    }
                    else if (shapenode.Name == "text")
                    {

                        #region 文字
                        // Point, Txt, Height and Align children are required. If one is missing,
                        // SelectSingleNode gives null, the access throws, and the whole parse
                        // returns false.
                        var pt = shapenode.SelectSingleNode("Point");
                        var x = double.Parse(pt.Attributes["x"].Value, CultureInfo.InvariantCulture);
                        var y = double.Parse(pt.Attributes["y"].Value, CultureInfo.InvariantCulture);
                        string str = shapenode.SelectSingleNode("Txt").InnerText;
                        double fh = double.Parse(shapenode.SelectSingleNode("Height").InnerText, CultureInfo.InvariantCulture);
                        XmlNode xn = shapenode.SelectSingleNode("Align");
                        // H and V are cast straight to ACadSharp's alignment enums, so their
                        // integers must match those enum values.
                        Int32 horzAlign = int.Parse(xn.Attributes["H"].Value);
                        Int32 vrtAlign = int.Parse(xn.Attributes["V"].Value);
                        double rotation = double.Parse(xn.Attributes["rotate"].Value, CultureInfo.InvariantCulture);
                        /////////
                        TextEntity txt1 = new TextEntity();
                        txt1.Style = caddoc.TextStyles["CPTYZT"];
                        txt1.InsertPoint = new XYZ(x, y, 0);
                        txt1.Height = fh;
                        txt1.Value = str;
                        txt1.Layer = caddoc.Layers["YTCPTY"];
                        // Color 256 is ByLayer, so text takes the layer's color 7 rather than a
                        // value from the XML.
                        txt1.Color = new Color(256);
                        txt1.HorizontalAlignment = (ACadSharp.Entities.TextHorizontalAlignment)horzAlign;
                        txt1.VerticalAlignment = (ACadSharp.Entities.TextVerticalAlignmentType)vrtAlign;
                        // Setting the alignment point to the same spot as the insert point keeps
                        // the text anchored at (x, y) whichever alignment is chosen.
                        txt1.AlignmentPoint = new XYZ(x, y, 0);
                        txt1.Rotation = rotation;
                        caddoc.ModelSpace.Entities.Add(txt1);
                        #endregion
                    }
                    else if (shapenode.Name == "circle")
                    {
                        #region 圆
                        // The center is read from x0/y0 attributes. Unlike lines, a Property child
                        // is mandatory here.
                        var pt = shapenode.SelectSingleNode("Center");
                        double x0 = double.Parse(pt.Attributes["x0"].Value, CultureInfo.InvariantCulture);
                        double y0 = double.Parse(pt.Attributes["y0"].Value, CultureInfo.InvariantCulture);
                        double rad = double.Parse(shapenode.SelectSingleNode("Radius").InnerText, CultureInfo.InvariantCulture);
                        XmlNode xn = shapenode.SelectSingleNode("Property");
                        Int32 mainType = int.Parse(xn.Attributes["type"].Value);
                        Int32 mainColor = int.Parse(xn.Attributes["color"].Value);
                        double mainScale = double.Parse(xn.Attributes["scale"].Value, CultureInfo.InvariantCulture);
                        Circle c = new Circle();
                        XYZ cPt = new XYZ(x0, y0, 0);
                        c.Center = cPt;
                        c.Radius = rad;
                        if (mainType == 6)
                        {
                            c.LineType = caddoc.LineTypes["ACAD_ISO02W100"];
                        }
                        c.LineTypeScale = mainScale;
                        c.Layer = caddoc.Layers["YTCPTY"];
                        Color clr = new Color((short)mainColor);
                        c.Color = clr;
                        caddoc.ModelSpace.Entities.Add(c);
                        #endregion
                    }
                    else if (shapenode.Name == "arc")
                    {
                        #region 圆弧
                        double a1, a2;
                        var pt = shapenode.SelectSingleNode("Center");
                        double x0 = double.Parse(pt.Attributes["x0"].Value, CultureInfo.InvariantCulture);
                        double y0 = double.Parse(pt.Attributes["y0"].Value, CultureInfo.InvariantCulture);
                        double rad = double.Parse(shapenode.SelectSingleNode("Radius").InnerText, CultureInfo.InvariantCulture);
                        XmlNode xnx = shapenode.SelectSingleNode("Angle");
                        a1 = double.Parse(xnx.Attributes["a1"].Value, CultureInfo.InvariantCulture);
                        a2 = double.Parse(xnx.Attributes["a2"].Value, CultureInfo.InvariantCulture);
                        XmlNode xn = shapenode.SelectSingleNode("Property");
                        Int32 mainType = int.Parse(xn.Attributes["type"].Value);
                        Int32 mainColor = int.Parse(xn.Attributes["color"].Value);
                        double mainScale = double.Parse(xn.Attributes["scale"].Value, CultureInfo.InvariantCulture);
                        Arc c = new Arc();
                        XYZ cPt = new XYZ(x0, y0, 0);
                        c.Center = cPt;
                        c.Radius = rad;
                        // The angles are copied as given, with no conversion or ordering check.
                        c.StartAngle = a1;
                        c.EndAngle = a2;
                        // For arcs, only type 1 selects a pattern, the CPTYBP symbol line; other
                        // values, including 6, keep the default.
                        if (mainType == 1)
                        {
                            c.LineType = caddoc.LineTypes["CPTYBP"];
                        }
                        c.LineTypeScale = mainScale;
                        c.Layer = caddoc.Layers["YTCPTY"];
                        Color clr = new Color((short)mainColor);
                        c.Color = clr;
                        caddoc.ModelSpace.Entities.Add(c);
                        #endregion
                    }
                }

            }
            catch (Exception ex)
            {
                // Any parse or format error ends here. Entities added before the error stay in
                // caddoc, but write returns false without saving.
                return false;
            }
            return true;
        }
    }
}
