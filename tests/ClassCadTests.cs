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
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dwg");
            Boolean written = !expected;
            Thread caller = new Thread(() =>
            {
                if (xml == null) Clipboard.Clear(); else Clipboard.SetText(xml);
                fixed (char* filename = path + "\0")
                {
                    written = new ClassCad().write(filename);
                }
            });
            caller.CurrentCulture = CultureInfo.InvariantCulture;
            caller.SetApartmentState(ApartmentState.STA);
            caller.Start();
            caller.Join();
            Assert.Equal(expected, written);
            if (!File.Exists(path)) return null;
            string record = File.ReadAllText(path);
            File.Delete(path);
            return record;
        }

        [Fact]
        public void WritesEveryElementKindOnTheLayer()
        {
            string record = Write(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "drawing.xml")), true);
            Assert.Contains("Polyline2D Vertices=(Location=0,0) (Location=100,0) Layer=YTCPTY Color=1 LineType=ACAD_ISO02W100 LineTypeScale=2", record);
            Assert.Contains("Polyline2D Vertices=(Location=0,10) (Location=50,60) (Location=100,10) Layer=YTCPTY Color=256", record);
            Assert.Contains("TextEntity Style=CPTYZT InsertPoint=10,20,0 AlignmentPoint=10,20,0 Height=3.5 Rotation=0 Value=Plan A HorizontalAlignment=1 VerticalAlignment=2 Layer=YTCPTY", record);
            Assert.Contains("Circle Center=50,50,0 Radius=25 Layer=YTCPTY Color=3 LineType=ACAD_ISO02W100", record);
            Assert.Contains("Arc StartAngle=0 EndAngle=90 Center=150,50,0 Radius=30 Layer=YTCPTY Color=5 LineType=CPTYBP LineTypeScale=10", record);
        }
    }
}
