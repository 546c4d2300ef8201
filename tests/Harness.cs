using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using PublicScripts.Utils;
using UnityEngine;

namespace Tests
{
    /// <summary>The stub server (stubs/server) on a free port of 127.0.0.1, for one test.</summary>
    public sealed class StubServer : IDisposable
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly Process process;
        private readonly List<string> output = new List<string>();
        public readonly string Url;
        public readonly string ResultsDir = Directory.CreateTempSubdirectory("results").FullName;

        public StubServer(string scenarioFile = null, string authMode = null, int enrollTtlMs = 120000)
        {
            var info = new ProcessStartInfo("node", "server.js")
            {
                WorkingDirectory = Path.Combine(Root, "stubs", "server"),
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.Environment["PORT"] = "0";
            info.Environment["RESULTS_DIR"] = ResultsDir;
            info.Environment["ENROLL_TTL_MS"] = enrollTtlMs.ToString();
            if (scenarioFile != null)
            {
                info.Environment["SCENARIO_FILE"] = scenarioFile;
            }
            if (authMode != null)
            {
                info.Environment["AUTH_MODE"] = authMode;
            }
            process = Process.Start(info);
            process.OutputDataReceived += (_, e) => Add(e.Data);
            process.ErrorDataReceived += (_, e) => Add(e.Data);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Assert(WaitFor(l => l.StartsWith("stub server listening"), 10), "stub server did not start: " + string.Join("\n", Output));
            var line = Output.First(l => l.StartsWith("stub server listening"));
            Url = line.Split(' ').First(w => w.StartsWith("http://")).TrimEnd(',');
        }

        private static void Assert(bool ok, string message)
        {
            if (!ok)
            {
                throw new InvalidOperationException(message);
            }
        }

        private void Add(string line)
        {
            if (line != null)
            {
                lock (output)
                {
                    output.Add(line);
                }
            }
        }

        public List<string> Output
        {
            get
            {
                lock (output)
                {
                    return output.ToList();
                }
            }
        }

        /// <summary>Waits (without running frames) until the server prints a matching line.</summary>
        public bool WaitFor(Func<string, bool> match, double seconds) => Until(() => Output.Any(match), seconds);

        private static bool Until(Func<bool> condition, double seconds)
        {
            var limit = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < limit)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(20);
            }
            return false;
        }

        public string Get(string path) => http.GetStringAsync(Url + path).Result;

        /// <summary>
        /// A researcher call: POST with a JSON body; returns the answer's text. A command that the
        /// server hands on over a device's socket waits (without running frames) until that socket
        /// is connected, since one sent before is lost.
        /// </summary>
        public string Post(string path, string json = "{}")
        {
            var kind = path == "/admin/enroll" ? "enroll" : path is "/admin/start" or "/admin/scenario" or "/admin/pause" or "/admin/resume" ? "main" : null;
            if (kind != null)
            {
                Until(() =>
                {
                    var lines = Output;
                    return lines.Count(l => l.StartsWith($"socket connect {kind} ")) > lines.Count(l => l.StartsWith($"socket disconnect {kind} "));
                }, 10);
            }
            return http.PostAsync(Url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            try
            {
                process.Kill(true);
                process.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>The checkout: the first folder above the test binaries that holds stubs/server.</summary>
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);

        private static string FindRoot(string dir) =>
            Directory.Exists(Path.Combine(dir, "stubs", "server")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
    }

    /// <summary>Starts the app the way the host does, with settings, and watches its log.</summary>
    public static class App
    {
        private static readonly List<string> log = new List<string>();

        static App()
        {
            Application.logMessageReceivedThreaded += (text, _, type) =>
            {
                lock (log)
                {
                    log.Add(type == LogType.Log ? text : $"{type}: {text}");
                }
            };
        }

        /// <summary>Sets the settings and boots the host (ExperimentScene). A null server keeps the app's own address.</summary>
        public static string Start(StubServer server = null, string eyes = "both", string hmdSerial = "LHR-TEST0001")
        {
            var data = Directory.CreateTempSubdirectory("data").FullName;
            Environment.SetEnvironmentVariable("EXP_SERVER", server?.Url);
            Environment.SetEnvironmentVariable("EXP_EYES", eyes);
            Environment.SetEnvironmentVariable("EXP_HMD_SERIAL", hmdSerial);
            Environment.SetEnvironmentVariable("EXP_DATA_DIR", data);
            lock (log)
            {
                log.Clear();
            }
            // A new process would read EXP_SERVER in Params' static initialiser, before HttpManager is made.
            Params.serverAddress = server?.Url ?? Params.PROD_SERVER_ADDRESS;
            Params.socketUrlAddress = server?.Url ?? Params.PROD_SERVER_SOCKET_ADDRESS;
            Host.Program.Boot();
            return data;
        }

        public static List<string> Log
        {
            get
            {
                lock (log)
                {
                    return log.ToList();
                }
            }
        }

        public static bool Logged(string part) => Log.Any(l => l.Contains(part));

        /// <summary>Runs frames until the condition holds; false after the time runs out.</summary>
        public static bool RunUntil(Func<bool> condition, double seconds = 15) => Engine.RunUntil(condition, seconds);

        /// <summary>Runs frames for a while.</summary>
        public static void Run(double seconds) => Engine.RunUntil(() => false, seconds);

        /// <summary>A host command, as typed on standard input; returns what it prints.</summary>
        public static string Input(string line) => Host.Commands.Execute(line);

        /// <summary>The visible UI, as the host's print command shows it.</summary>
        public static string Ui() => Host.Commands.PrintUi();
    }
}
