// Short examples of the library parts.
//   power STATE...  PowerMonitor's notifications while the power state changes to each STATE
//                   (on, unattended, suspend) through coredll's SetSystemPowerState.
//   bmp FILE        BitmapPicture's printer raster of a BMP file, '#' for a set bit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using PrinterDemo;
using ScanTest;

namespace Examples
{
    static class Program
    {
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        static extern int SetSystemPowerState(string name, int flags, int options);

        /// <summary>
        /// Maps each state word accepted on the command line to the flag value sent with it to
        /// SetSystemPowerState; Main also uses its keys to check the arguments.
        /// </summary>
        static readonly Dictionary<string, int> States = new Dictionary<string, int>
        {
            { "on", PowerMonitor.PM_STATE_ON },
            { "unattended", PowerMonitor.PM_STATE_UNATTENDED },
            { "suspend", PowerMonitor.PM_STATE_SUSPEND },
        };

        static int Main(string[] args)
        {
            // The bmp mode needs exactly two arguments; any other count falls through to the power
            // check and then the usage text.
            if (args.Length == 2 && args[0] == "bmp")
            {
                BitmapPicture picture = new BitmapPicture();
                picture.OpenBmpFile(args[1]);
                // PictureData holds one row per dimension-0 index, with eight pixels packed into
                // each byte, highest bit first. For example, x = 10 reads byte 1 with mask 0x80 >>
                // 2 = 0x20. The inner loop stops at BiWidth, so the unused bits at the end of a
                // row are never printed.
                for (int row = 0; row < picture.PictureData.GetLength(0); row++)
                {
                    StringBuilder line = new StringBuilder();
                    for (int x = 0; x < picture.BmpInfo.BiWidth; x++)
                        line.Append((picture.PictureData[row, x / 8] & (0x80 >> (x % 8))) != 0 ? '#' : '.');
                    Console.WriteLine(line);
                }
                return 0;
            }
            // Every word after "power" must be a key of States, and there must be at least one;
            // otherwise the usage text is printed and 2 is returned.
            if (args.Length > 1 && args[0] == "power" && args.Skip(1).All(States.ContainsKey))
            {
                PowerMonitor monitor = new PowerMonitor();
                // The handler prints PM_STATE_ON only for that exact value and prints
                // PM_STATE_UNATTENDED for any other value.
                monitor.PmNotify += (sender, e) =>
                    Console.WriteLine("PmNotify: " + (e.pmstate == PowerMonitor.PM_STATE_ON ? "PM_STATE_ON" : "PM_STATE_UNATTENDED"));
                Thread.Sleep(1000); // PowerMonitor registers on its own thread
                for (int i = 1; i < args.Length; i++)
                {
                    Console.WriteLine("SetSystemPowerState: " + args[i]);
                    // The States lookup cannot fail here, because the guard above already checked
                    // every argument.
                    SetSystemPowerState(args[i], States[args[i]], 0);
                    Thread.Sleep(200);
                }
                // Exit is a static field of PowerMonitor, not a member of this instance, and it is
                // set only after the last state has been requested.
                PowerMonitor.Exit = true;
                return 0;
            }
            // Exit code 2 marks a bad argument list, and 0 marks a completed mode.
            Console.Error.WriteLine("usage: Examples.exe power on|unattended|suspend... | bmp FILE");
            return 2;
        }
    }
}
