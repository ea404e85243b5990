/*
 * Sets up a shared environment for the rating tests and offers helpers that drive the rating
 * program both in process and as child processes. The constructor starts the python server script
 * and reads its port from the first output line. A background thread then collects each later
 * output line as the request log. The constructor also routes in-process web requests to that
 * server, creates the rating ini and waits for the star mapping before it loads customization and
 * analytics. App copies the build output and compiles the host on first use, Run starts a copy
 * under mono, and FindProgram finds it again through /proc.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DrFone.OnlineRating;
using Microsoft.CSharp;
using Syromex.CBS;
using Syromex.DrFone.Common.GATracker;
using Xunit;

namespace DrFone.Tests
{
    /// <summary>
    /// The rating program's world for one test class: the rating switch server stand-in on a free loopback port
    /// (this process reaches it as its proxy, child processes through http_proxy), the rating ini under a temp
    /// config folder, Customization.xml and the analytics stand-in's event file, and a copy of the program's
    /// output beside a small host that records a status and calls StartByPrc, as the product does.
    /// </summary>
    public sealed class RatingFixture : IDisposable
    {
        /// <summary>
        /// Ini key used in process; it also appears in tracked event names and in the server's
        /// request log.
        /// </summary>
        public const string Key = "RatingTest";
        /// <summary>
        /// Star mapping served to the program: old_value 6 becomes 4, 1 becomes 5 and 3 becomes 0,
        /// each at percent 100.
        /// </summary>
        private const string Mapping = "[{\"name\":\"preselect\",\"old_value\":6,\"new_value\":4,\"percent\":100}," +
            "{\"name\":\"one\",\"old_value\":1,\"new_value\":5,\"percent\":100},{\"name\":\"three\",\"old_value\":3,\"new_value\":0,\"percent\":100}]";
        /// <summary>
        /// Source of Host.exe: Init takes the key from the first argument, the status is set to
        /// Success, then StartByPrc runs, so the started program finds a recorded status.
        /// </summary>
        private const string HostSource = "[assembly: System.Reflection.AssemblyCompany(\"Syromex\")]\n" +
            "class Host { static void Main(string[] a) { DrFone.OnlineRating.RatingConfig.Init(a[0]);\n" +
            "DrFone.OnlineRating.RatingConfig.GetInstance().Result = DrFone.OnlineRating.OperateResult.Success;\n" +
            "DrFone.OnlineRating.StartRatingExeHelper.StartByPrc(); } }";

        /// <summary>
        /// Its standard output gives the port first, then one line per request.
        /// </summary>
        private readonly Process server;
        private readonly List<string> requests = new List<string>();
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the proxy that was in
        /// effect before the fixture replaced it; Dispose puts it back.
        /// </summary>
        private readonly IWebProxy oldProxy = WebRequest.DefaultWebProxy;
        public readonly string Proxy, IniPath, EventFile, ShippedXml, AppDir, ChildConfig, ChildTemp;

        public RatingFixture()
        {
            TestEnv.Ensure();
            string dir = TestEnv.NewDir("rating");
            File.WriteAllText(Path.Combine(dir, "mapping.json"), Mapping);
            // Port argument 0 leaves the choice of port to the script, which reports it on its
            // first output line.
            server = Process.Start(new ProcessStartInfo("python3", Quote(Path.Combine(TestEnv.RepoDir, "stubs", "rating_server.py")) + " 0 " + Quote(Path.Combine(dir, "mapping.json")) + " " + Process.GetCurrentProcess().Id)
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the script writes its port, which every later step needs.
            string port = server.StandardOutput.ReadLine();
            // A background thread, so it cannot keep the test process alive; it ends when the
            // server's output closes and ReadLine returns null.
            new Thread(() => { string line; while ((line = server.StandardOutput.ReadLine()) != null) lock (requests) requests.Add(line); }) { IsBackground = true }.Start();
            Proxy = "http://127.0.0.1:" + port;
            WebRequest.DefaultWebProxy = new WebProxy(Proxy);

            string config = Path.Combine(dir, "config");
            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Set only around the first use of RatingConfig so that its ini is created under the
            // temp config folder; the old value is restored right after.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            RatingConfig.RatingIniFileKey = Key;
            // Writing HasRated makes the ini exist, and the search below depends on it.
            RatingConfig.GetInstance().HasRated = false;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            // Single fails the fixture unless exactly one ini with this key exists in any
            // subfolder.
            IniPath = Directory.GetFiles(config, "drfone_" + Key + "_Rating.ini", SearchOption.AllDirectories).Single();
            // Key 6 comes only from the served mapping, so its presence shows the fetch has
            // finished.
            Assert.True(WaitFor(() => RatingSwitchHelper.StarInfo.ContainsKey(6)), "no star mapping from the server stand-in");

            ShippedXml = Path.Combine(TestEnv.RepoDir, "003_DrFoneRating", "Customization.xml");
            CustomizeClient.Init(ShippedXml, null);
            // PID 3360 is the pid the tests expect in the opened pages; the events file is written
            // into dir.
            GATracker.Init("UA-TEST", string.Empty, "unlock", "1.0", null, 3360, dir, "Syromex", true);
            EventFile = Path.Combine(dir, "ga_events.log");

            AppDir = Path.Combine(dir, "app");
            ChildConfig = Path.Combine(dir, "child-config");
            ChildTemp = Path.Combine(dir, "child-tmp");
            // AppDir is left uncreated here, because App treats its existence as the sign that the
            // copy is done.
            Directory.CreateDirectory(ChildTemp);
        }

        public string[] Requests
        {
            // Copied under the lock because the reader thread may append while a test reads.
            get { lock (requests) return requests.ToArray(); }
        }

        public string[] Events()
        {
            // Empty when nothing is tracked yet, so callers can use Length as a baseline.
            return File.Exists(EventFile) ? File.ReadAllLines(EventFile) : new string[0];
        }

        /// <summary>The program's output copied to a temp folder, with the host compiled beside it (done once).</summary>
        public string App(string name)
        {
            if (!Directory.Exists(AppDir))
            {
                // Takes the build configuration from the test's own output folder: a base
                // directory ending in bin/Debug/net48/ loses its trailing separator, its parent is
                // bin/Debug, and that folder's name is Debug.
                string config = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
                string output = Path.Combine(TestEnv.RepoDir, "003_DrFoneRating", "bin", config, "net48");
                Directory.CreateDirectory(AppDir);
                // Copies top-level files only.
                foreach (string file in Directory.GetFiles(output))
                    File.Copy(file, Path.Combine(AppDir, Path.GetFileName(file)));
                // The host references the program and Stubs.dll inside AppDir and so loads them
                // from beside itself.
                var parameters = new CompilerParameters(new[] { Path.Combine(AppDir, "DrFoneOnlineRating.exe"), Path.Combine(AppDir, "Stubs.dll") },
                    Path.Combine(AppDir, "Host.exe")) { GenerateExecutable = true };
                CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, HostSource);
                Assert.False(result.Errors.HasErrors, string.Join("\n", result.Output.Cast<string>()));
            }
            return Path.Combine(AppDir, name);
        }

        /// <summary>Starts `mono exe key` with the config folder, temp folder (the instance lock) and proxy of the children.</summary>
        public Process Run(string exe, string key)
        {
            // The key is appended without quotes, so it must not contain spaces.
            var info = new ProcessStartInfo("mono", Quote(App(exe)) + " " + key) { UseShellExecute = false };
            // Children use their own config folder, apart from the fixture's ini, so a test copies
            // an ini here when a child must read it.
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = ChildConfig;
            info.EnvironmentVariables["TMPDIR"] = ChildTemp;
            // Children take their proxy from http_proxy, because DefaultWebProxy affects only this
            // process.
            info.EnvironmentVariables["http_proxy"] = Proxy;
            return Process.Start(info);
        }

        /// <summary>The id of the running program started with this key, or 0.</summary>
        public int FindProgram(string key)
        {
            // Matching uses this exact path, the same string that Run passes to mono.
            string exe = App("DrFoneOnlineRating.exe");
            foreach (string proc in Directory.GetDirectories("/proc"))
            {
                int pid;
                string[] args;
                try
                {
                    // cmdline separates a process's arguments with NUL characters.
                    args = File.ReadAllText(Path.Combine(proc, "cmdline")).Split('\0');
                }
                catch (IOException)
                {
                    // A process may exit between the listing and the read; such entries are
                    // skipped.
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                // Both the program path and the key must match whole arguments; non-numeric /proc
                // entries fail TryParse; the first match wins.
                if (int.TryParse(Path.GetFileName(proc), out pid) && args.Contains(exe) && args.Contains(key))
                    return pid;
            }
            return 0;
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            // Polls every 50 ms and checks the condition before the deadline, so a condition that
            // already holds returns true at once; false comes back only after more than the given
            // seconds.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(50))
            {
                if (DateTime.Now > end)
                    return false;
            }
            return true;
        }

        /// <summary>New lines of the stand-ins' log since the given length.</summary>
        public static string StubLogSince(long length)
        {
            string log = TestEnv.ReadStubLog();
            // Assumes the log only grows; a log that is no longer than the given length gives an
            // empty string.
            return log.Length > length ? log.Substring((int)length) : string.Empty;
        }

        public static Control Find(Form form, string name)
        {
            // Searches nested controls too; Single throws when the name is missing or appears more
            // than once.
            return form.Controls.Find(name, true).Single();
        }

        /// <summary>A click on a control, as the mouse gives it (a check box toggles, then Click is raised).</summary>
        public static void Click(Form form, string name)
        {
            // OnClick is protected, so it is reached through reflection; an exception thrown
            // inside it arrives wrapped in TargetInvocationException.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find(form, name), new object[] { EventArgs.Empty });
        }

        private static string Quote(string path)
        {
            return "\"" + path + "\"";
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = oldProxy;
            // Killing the server closes its output, which ends the reader thread.
            server.Kill();
            server.WaitForExit();
            server.Dispose();
        }
    }
}
