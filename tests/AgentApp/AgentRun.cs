using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace VeltaLio.Tests.AgentApp
{
    /// <summary>
    /// The agent program (027) as its own process, with the enrollment/support server stand-in and the technician's
    /// console (AnchorServer.exe), and its pipe peers played by the signed PipeClient.exe, so the agent's peer check
    /// admits them. Each run has its own data folder and temp folder (where the pipes are).
    /// </summary>
    internal sealed class AgentRun : IDisposable
    {
        public const string ServicePipe = "VeltaLio.IPC.Windows.Agent.Server";
        public const string UiPipe = "VeltaLio.IPC.Windows.Agent.Presentation.Server";

        private readonly string displayName;
        private readonly string folder = Path.Combine(Programs.Programs.TempRoot, "agent-" + Path.GetRandomFileName());

        public Peer Console { get; }
        public Process Agent { get; }
        public string AnchorUrl { get; }

        /// <summary>The agent's data folder (settings in Data/, logs in Logs/).</summary>
        public string DataFolder => Path.Combine(folder, "Assist");

        /// <summary>An X display of its own (Xvfb), for the remote-control tool's screens.</summary>
        private readonly Process display;

        /// <param name="proxy">The agent's http_proxy; loopback addresses go around it.</param>
        public AgentRun(string consoleArguments = "", string agentArguments = "", string proxy = null, bool withDisplay = false)
        {
            Directory.CreateDirectory(folder);
            if (withDisplay)
            {
                display = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 640x480x24 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
                displayName = ":" + display.StandardOutput.ReadLine();
            }
            Console = new Peer(Start("AnchorServer.exe", "--enrollment enr-1:2468 " + consoleArguments, true));
            AnchorUrl = Console.WaitFor("anchor url: ").Substring("anchor url: ".Length);
            Agent = Start("VeltaLio.Windows.Agent.App.exe", agentArguments, false, proxy: proxy);
        }

        public JObject Register(string pin = "2468", string server = null, string emmId = null, int timeout = 30000) => Call(ServicePipe, "register",
            $"{{\"Server\":\"{server ?? AnchorUrl}\",\"EnrollmentId\":\"enr-1\",\"EnrollmentPin\":\"{pin}\",{(emmId == null ? "" : $"\"EmmId\":\"{emmId}\",")}\"DeviceOwnership\":1}}", timeout);

        /// <summary>
        /// The technician asks for the tool, the device user (on the UI's connection) approves it, and the technician
        /// types the session PIN the agent set; the console's answer to the request.
        /// </summary>
        public string StartTool(Peer ui, string tool)
        {
            Console.Send("tool " + tool);
            var prompt = ui.WaitForMessage("push", "view.ui.eligibility");
            ui.Send($"reply {prompt["sequence-number"]} {{\"Status\":0}}");
            Match sessionPin;
            while (!(sessionPin = Regex.Match(Console.WaitFor("session PIN: "), @"^session PIN: (\d+) \(")).Success)
            {
            }
            Console.Send(sessionPin.Groups[1].Value);
            return Console.WaitFor("[tool] ");
        }

        /// <summary>The first line of the agent's logs that holds the text, once it is written.</summary>
        public string WaitForLog(string text, int timeout = 60000)
        {
            for (var until = DateTime.UtcNow.AddMilliseconds(timeout); DateTime.UtcNow < until; System.Threading.Thread.Sleep(200))
            {
                var logs = Path.Combine(DataFolder, "Logs");
                var line = (Directory.Exists(logs) ? Directory.GetFiles(logs, "aplog*") : new string[0])
                    .SelectMany(file =>
                    {
                        using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                            return reader.ReadToEnd().Split('\n');
                    })
                    .FirstOrDefault(l => l.Contains(text));
                if (line != null)
                    return line;
            }
            throw new TimeoutException("no log line with: " + text);
        }

        /// <summary>Sends one action on a new connection; the reply, or null when none comes.</summary>
        public JObject Call(string pipe, string action, string data = null, int timeout = 30000)
        {
            using (var process = Start("PipeClient.exe", $"{pipe} --timeout {timeout} {action} {Quote(data)}", false, true))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                var reply = output.Split('\n').FirstOrDefault(line => line.StartsWith("reply: "));
                return reply == null ? null : JObject.Parse(reply.Substring("reply: ".Length));
            }
        }

        /// <summary>A peer that stays connected: actions and replies to the agent's prompts go on its stdin.</summary>
        public Peer Open(string pipe) => new Peer(Start("PipeClient.exe", $"{pipe} --timeout 30000", true));

        /// <summary>The agent's stored setting of that name.</summary>
        public JToken Setting(string name) => JObject.Parse(File.ReadAllText(Path.Combine(DataFolder, "Data", "settings.json")))[name];

        private Process Start(string exe, string arguments, bool input, bool output = false, string proxy = null)
        {
            var info = Programs.Programs.StartInfo(exe, arguments);
            info.RedirectStandardInput = input;
            info.RedirectStandardOutput = input || output;
            info.WorkingDirectory = Programs.Programs.TestDir;
            info.EnvironmentVariables["TMPDIR"] = folder;
            info.EnvironmentVariables["SNAP_USER_DATA"] = folder;
            if (displayName != null)
                info.EnvironmentVariables["DISPLAY"] = displayName;
            if (proxy != null)
                info.EnvironmentVariables["http_proxy"] = proxy;
            return Process.Start(info);
        }

        private static string Quote(string data) => data == null ? "" : "\"" + data.Replace("\"", "\\\"") + "\"";

        public void Dispose()
        {
            foreach (var process in new[] { Agent, Console.Process, display }.Where(p => p != null))
            {
                if (!process.HasExited)
                    process.Kill();
                process.Dispose();
            }
        }

        /// <summary>A process whose output lines are read as they come.</summary>
        internal sealed class Peer : IDisposable
        {
            private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

            public Process Process { get; }

            public Peer(Process process)
            {
                Process = process;
                process.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                        lines.Add(e.Data);
                };
                process.BeginOutputReadLine();
            }

            public void Send(string line)
            {
                Process.StandardInput.WriteLine(line);
                Process.StandardInput.Flush();
            }

            /// <summary>The first line from now on that holds the text; lines before it are passed over.</summary>
            public string WaitFor(string text, int timeout = 60000)
            {
                var until = DateTime.UtcNow.AddMilliseconds(timeout);
                while (lines.TryTake(out var line, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
                {
                    if (line.Contains(text))
                        return line.Substring(line.IndexOf(text, StringComparison.Ordinal));
                }
                throw new TimeoutException("no line with: " + text);
            }

            /// <summary>The next message printed as "push: …" or "reply: …" (kind) for the action.</summary>
            public JObject WaitForMessage(string kind, string action)
            {
                while (true)
                {
                    var message = JObject.Parse(WaitFor(kind + ": {").Substring(kind.Length + 2));
                    if ((string)message["action"] == action)
                        return message;
                }
            }

            public void Dispose()
            {
                if (!Process.HasExited)
                    Process.Kill();
                Process.Dispose();
            }
        }
    }
}
