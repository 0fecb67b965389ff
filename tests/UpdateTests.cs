/*
 * Runs end-to-end update scenarios against a fresh temporary folder per test. Each test copies the
 * built program into that folder and serves a program folder and copied data files through
 * UpdateServer on a free port. It then starts the program with http_proxy aimed at that port.
 * Results come from the files the program leaves in its folder and from window names. Run waits
 * for the main window and then kills the program, while Start returns the process to tests that
 * drive its windows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Substation_Simulator.Tests
{
    // Each test runs a copy of the built program under Mono, as its users start it, against the
    // UpdateServer stand-in on a loopback port, and watches its windows on xvfb-run's display.
    public class UpdateTests : IDisposable
    {
        static readonly string Out = AppDomain.CurrentDomain.BaseDirectory; // tests/bin/<Configuration>/net48/
        /// <summary>
        /// Four levels up from tests/bin/&lt;Configuration&gt;/net48/ is the repository root.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(Out, "../../../.."));
        /// <summary>
        /// Uses the test build's configuration name, so a Debug test run reads src/bin/Debug/net48.
        /// </summary>
        static readonly string Built = Path.Combine(Root, "src/bin", new DirectoryInfo(Out).Parent.Name, "net48");
        /// <summary>
        /// A marker write time: a data file still carrying it after a run was not rewritten by the
        /// program.
        /// </summary>
        static readonly DateTime Old = new DateTime(2000, 1, 1);
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own random folder.
        /// </summary>
        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly string app, data;

        public UpdateTests()
        {
            // The program folder starts with only the executable, so up.exe and the data files can
            // only come from the server.
            app = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;
            data = Directory.CreateDirectory(Path.Combine(root, "data")).FullName;
            File.Copy(Path.Combine(Built, "Substation Simulator.exe"), App("Substation Simulator.exe"));
            // UpdateServer derives each data file's version from its write time in this folder, so
            // tests change versions by setting write times here.
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "stubs/data")))
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
        }

        public void Dispose()
        {
            // pkill -f matches full command lines containing root, ending any program or up.exe
            // left from this test.
            Bash("pkill -f " + root);
            Directory.Delete(root, true);
        }

        [Fact]
        public void FirstStartWritesUpdaterAndFetchesDataFilesThenShowsMainWindow()
        {
            // On a first run the program must write up.exe byte for byte as built and fetch both
            // data files.
            int port = Serve(Built);
            Run(port);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Built, "up.exe")), File.ReadAllBytes(App("up.exe")));
            Assert.True(File.Exists(App("Data1.EBE")) && File.Exists(App("Data2.EBE")));

            File.Delete(App("Data2.EBE"));
            // With Data2.EBE gone and every data request dropped, the main window still appears
            // and Data2.EBE stays missing.
            Run(DropDataFiles(port));
            Assert.False(File.Exists(App("Data2.EBE")));
        }

        [Fact]
        public void OnlyMissingChangedDamagedOrMisnamedDataFilesAreFetched()
        {
            // Fixes one write time, and so one version, for the served data files for the rest of
            // the test.
            foreach (string file in Directory.GetFiles(data))
                File.SetLastWriteTimeUtc(file, new DateTime(2026, 1, 1));
            int port = Serve(Built);
            Run(port);
            byte[] data1 = File.ReadAllBytes(App("Data1.EBE")), data2 = File.ReadAllBytes(App("Data2.EBE"));

            // Both files keep the Old marker only if the program trusts them because their
            // versions match the list.
            KeepOld();
            Run(port);
            Assert.Equal(Old, File.GetLastWriteTimeUtc(App("Data1.EBE")));
            Assert.Equal(Old, File.GetLastWriteTimeUtc(App("Data2.EBE")));

            File.WriteAllBytes(App("Data1.EBE"), data2); // same version, but it names Data2.EBE
            // A truncated copy counts as damaged.
            File.WriteAllBytes(App("Data2.EBE"), data2.Take(100).ToArray());
            Run(port);
            Assert.Equal(data1, File.ReadAllBytes(App("Data1.EBE")));
            Assert.Equal(data2, File.ReadAllBytes(App("Data2.EBE")));

            // New content and a new write time give Data1 a new version in Data0's list, so only
            // Data1 should be fetched again.
            File.AppendAllText(Path.Combine(data, "Data1"), "changed");
            File.SetLastWriteTimeUtc(Path.Combine(data, "Data1"), new DateTime(2026, 2, 1));
            KeepOld();
            Run(port);
            Assert.NotEqual(Old, File.GetLastWriteTimeUtc(App("Data1.EBE")));
            Assert.Equal(Old, File.GetLastWriteTimeUtc(App("Data2.EBE")));
        }

        [Fact]
        public void ServedExeThatDiffersReplacesTheProgramThroughUpAndRunsAgain()
        {
            // The served exe has bytes appended, so it differs from the running one and has to
            // arrive through up.exe.
            string served = Directory.CreateDirectory(Path.Combine(root, "served")).FullName;
            foreach (string file in Directory.GetFiles(Built))
                File.Copy(file, Path.Combine(served, Path.GetFileName(file)));
            File.AppendAllText(Path.Combine(served, "Substation Simulator.exe"), "new");
            Run(Serve(served));
            Assert.Equal(File.ReadAllBytes(Path.Combine(served, "Substation Simulator.exe")), File.ReadAllBytes(App("Substation Simulator.exe")));
        }

        [Fact]
        public void WithoutServerShowsElapsedTimeAndNoConnectionAndCancelQuits()
        {
            // Nothing listens on a fresh free port, so every download fails.
            Process program = Start(FreePort());
            Assert.NotNull(Window(name => name.StartsWith(" 0:0:"), 20));
            Assert.NotNull(Window(name => name == "اتصال اینترنت برقرار نیست", 15));
            // Coordinates are relative to the found window, so this clicks inside the cancel
            // button.
            Bash("xdotool mousemove --window " + Window(name => name == "انصراف", 1) + " 10 10 click 1");
            Assert.True(program.WaitForExit(10000));
        }

        string App(string name) => Path.Combine(app, name);

        void KeepOld()
        {
            File.SetLastWriteTimeUtc(App("Data1.EBE"), Old);
            File.SetLastWriteTimeUtc(App("Data2.EBE"), Old);
        }

        /// <summary>
        /// Port 0 makes the system choose an unused port, which stopping the listener hands back
        /// for the caller to use.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        int Serve(string programFolder)
        {
            int port = FreePort();
            // A background thread does not keep the test process alive, so the endless server loop
            // ends with it.
            new Thread(() => UpdateServer.Program.Main(new[] { port.ToString(), programFolder, data })) { IsBackground = true }.Start();
            return port;
        }

        // passes Data0.EBE on to the server and drops every data file's request, as a lost connection would
        static int DropDataFiles(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        var request = new byte[4096];
                        int length = client.GetStream().Read(request, 0, request.Length);
                        // Only Data0 requests are forwarded; any other connection is closed
                        // unanswered.
                        if (Encoding.ASCII.GetString(request, 0, length).Contains("/Data0.EBE "))
                            using (var server = new TcpClient("127.0.0.1", port))
                            {
                                server.GetStream().Write(request, 0, length);
                                // Copies the whole reply, which ends when UpdateServer closes the
                                // connection after answering.
                                server.GetStream().CopyTo(client.GetStream());
                            }
                    }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        Process Start(int port)
        {
            // The path is quoted because it contains a space.
            var info = new ProcessStartInfo("mono", "\"" + App("Substation Simulator.exe") + "\"") { UseShellExecute = false, WorkingDirectory = app };
            // Lets Mono map backslashes and letter case in the program's paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
            return Process.Start(info);
        }

        // starts the program, waits for the main window that Class1 shows, then ends the program
        void Run(int port)
        {
            Start(port);
            Assert.NotNull(Window(name => name == "Substation Simulator", 30));
            // Waits until no process from the app folder remains, up.exe included, so the next
            // step sees settled files.
            Bash("pkill -f " + app + "; while pgrep -f " + app + "; do sleep 0.1; done");
        }

        // the id of the first window whose name matches: xdotool's search misses non-Latin names
        static string Window(Func<string, bool> match, int seconds)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(300))
            {
                // Lists every window as "id name" and matches names here.
                foreach (string line in Bash("for w in $(xdotool search --name ''); do echo \"$w $(xdotool getwindowname $w)\"; done").Split('\n'))
                    if (line.Contains(" ") && match(line.Substring(line.IndexOf(' ') + 1)))
                        return line.Substring(0, line.IndexOf(' '));
            }
            // Null lets the caller's Assert.NotNull report a window that never appeared.
            return null;
        }

        static string Bash(string script)
        {
            // Feeding the script through standard input spares quoting it as an argument.
            var info = new ProcessStartInfo("bash") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            using (Process bash = Process.Start(info))
            {
                bash.StandardInput.Write(script);
                bash.StandardInput.Close();
                // Reading to the end before WaitForExit keeps bash from stalling on a full output
                // pipe.
                string output = bash.StandardOutput.ReadToEnd();
                bash.WaitForExit();
                return output;
            }
        }
    }
}
