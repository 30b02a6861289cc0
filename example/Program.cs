using ACadLib;
using System;
using System.IO;
using System.Windows.Forms;

namespace ACadLibExample
{
    /// <summary>
    /// Does the caller's part: puts the XML file of args[0] on the clipboard and writes args[1].
    /// </summary>
    static class Program
    {
        [STAThread]
        static unsafe void Main(string[] args)
        {
            Clipboard.SetText(File.ReadAllText(args[0]));
            Boolean written;
            fixed (char* filename = args[1] + "\0")
            {
                written = new ClassCad().write(filename);
            }
            Console.WriteLine(written);
            if (written) Console.Write(File.ReadAllText(args[1]));
        }
    }
}
