// Stand-in for the outside updater up.exe: puts "Substation Simulator1.exe", which frm_Update
// wrote beside it, in place of the program and starts the program again.
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace up
{
    static class Program
    {
        static void Main()
        {
            // frm_Update starts it by a path with backslashes, which Mono keeps in its location
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/'));
            string exe = Path.Combine(folder, "Substation Simulator.exe");
            for (int i = 0; ; i++)
            {
                try
                {
                    File.Copy(exe.Replace(".exe", "1.exe"), exe, true);
                    File.Delete(exe.Replace(".exe", "1.exe"));
                    break;
                }
                catch when (i < 50)
                {
                    Thread.Sleep(200); // the old program may still be running
                }
            }
            Process.Start(exe);
        }
    }
}
