/*
 * Runs ClassCad.write against XML placed on the clipboard and checks the plain-text record it
 * leaves at a temporary path. The Write helper handles the whole exchange: it sets the clipboard,
 * calls write on its own STA thread under a comma-decimal culture, asserts the returned flag, then
 * reads and deletes the file. The facts and theories then match substrings of that record, or
 * expect null when write refuses.
 */
using ACadLib;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Every test goes through the one process-wide clipboard.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ACadLib.Tests
{
    public unsafe class ClassCadTests
    {
        /// <summary>
        /// Puts xml on the clipboard (null clears it) and calls write from an STA thread, as a
        /// caller does; gives the written record, or null when no file was written.
        /// </summary>
        static string Write(string xml, bool expected)
        {
            // A fresh GUID name per call keeps a file left by one test from being read by another.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dwg");
            // Starting at the opposite of expected means the assertion passes only if write
            // actually returns the expected value; for example, with expected true the flag starts
            // false.
            Boolean written = !expected;
            Thread caller = new Thread(() =>
            {
                if (xml == null) Clipboard.Clear(); else Clipboard.SetText(xml);
                fixed (char* filename = path + "\0")
                {
                    written = new ClassCad().write(filename);
                }
            });
            // A comma-decimal culture: the XML's dot decimals must still be read as such.
            caller.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            // Clipboard calls need a single-threaded apartment, so the thread must be set to STA
            // before Start.
            caller.SetApartmentState(ApartmentState.STA);
            caller.Start();
            // Join must come before the assertion, because written is assigned on the other
            // thread.
            caller.Join();
            Assert.Equal(expected, written);
            // RefusesWithoutWriting relies on this null to show that no file was created.
            if (!File.Exists(path)) return null;
            string record = File.ReadAllText(path);
            File.Delete(path);
            return record;
        }

        [Fact]
        public void WritesEveryElementKindOnTheLayer()
        {
            // drawing.xml is read from the test output folder, so it has to be copied there with
            // the binaries.
            string record = Write(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "drawing.xml")), true);
            Assert.Contains("Polyline2D Vertices=(Location=0,0) (Location=100,0) Layer=YTCPTY Color=1 LineType=ACAD_ISO02W100 LineTypeScale=2", record);
            Assert.Contains("Polyline2D Vertices=(Location=0,10) (Location=50,60) (Location=100,10) Layer=YTCPTY Color=256 LineType=ByLayer LineTypeScale=1", record);
            Assert.Contains("TextEntity Style=CPTYZT InsertPoint=10,20,0 AlignmentPoint=10,20,0 Height=3.5 Rotation=30 Value=Plan A HorizontalAlignment=1 VerticalAlignment=2 Layer=YTCPTY Color=256", record);
            Assert.Contains("Circle Center=50,50,0 Radius=25 Layer=YTCPTY Color=3 LineType=ACAD_ISO02W100", record);
            Assert.Contains("Arc StartAngle=0 EndAngle=90 Center=150,50,0 Radius=30 Layer=YTCPTY Color=5 LineType=CPTYBP LineTypeScale=10", record);
        }

        [Fact]
        public void SetsUpTheDocument()
        {
            string record = Write("<d version='1'><polyline/></d>", true);
            Assert.Contains("Header Version=AC1018", record);
            Assert.Contains("Layer Color=7 Name=YTCPTY", record);
            // Expects the CPTYBP line type as three segments, with a shape segment from style
            // CPTYPX between two dashes.
            Assert.Contains("Segments=(Length=1 Flags=0 ShapeNumber=0 Style= Scale=0 Offset=0,0 Rotation=0) (Length=0 Flags=Shape ShapeNumber=130 Style=CPTYPX Scale=0.5 Offset=0,0.5 Rotation=0) (Length=1 Flags=0 ShapeNumber=0 Style= Scale=0 Offset=0,0 Rotation=0) Name=CPTYBP", record);
        }

        /// <summary>
        /// The first case expects the later Property's color 4 and scale 3 with ByLayer; the third
        /// expects a polyline after a rect still to be written.
        /// </summary>
        [Theory]
        [InlineData("<line><Point x='0' y='0'/><Property type='6' color='1' scale='2'/><Property type='0' color='4' scale='3'/></line>",
            "Polyline2D Vertices=(Location=0,0) Layer=YTCPTY Color=4 LineType=ByLayer LineTypeScale=3")]
        [InlineData("<arc><Center x0='0' y0='0'/><Radius>1</Radius><Angle a1='0' a2='1'/><Property type='6' color='2' scale='1'/></arc>",
            "Layer=YTCPTY Color=2 LineType=ByLayer")]
        [InlineData("<rect/><polyline><Point x='1' y='2'/></polyline>", "Polyline2D Vertices=(Location=1,2)")]
        public void AppliesTheElementRules(string elements, string expected)
        {
            Assert.Contains(expected, Write("<d version='1'>" + elements + "</d>", true));
        }

        /// <summary>
        /// Each case must make write return false and leave no file: a cleared clipboard, another
        /// version, no elements, this text element, and XML missing its closing tag.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("<d version='1.02'><polyline/></d>")]
        [InlineData("<d version='1'/>")]
        [InlineData("<d version='1'><text><Point x='0' y='0'/><Txt>a</Txt><Align H='0' V='0' rotate='0'/></text></d>")]
        [InlineData("<d version='1'><polyline/>")]
        public void RefusesWithoutWriting(string xml)
        {
            Assert.Null(Write(xml, false));
        }
    }
}
