using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VeltaLio.Tests.Programs;
using VeltaLio.Windows.Utils.Helper;
using VeltaLio.Windows.Utils.Manager;
using Xunit;
using static VeltaLio.Tests.AgentApp.AgentRun;

namespace VeltaLio.Tests.AgentApp
{
    /// <summary>
    /// The agent program's IPC jobs, one family a test, through the service and presentation pipes that
    /// ProgramManager opens. Status -1 is success, -2 failure.
    /// </summary>
    [Collection("Programs")]
    public class AgentAppTests
    {
        [Fact]
        public void ServicePipeRegistersReportsAndUnregisters()
        {
            using (var run = new AgentRun())
            {
                Assert.Equal(-2, (int)run.Register("0000")["data"]["Status"]);
                Assert.Equal(-1, (int)run.Register()["data"]["Status"]);
                var info = run.Call(ServicePipe, "enrollmentinfo")["data"];
                Assert.True((bool)info["IsEnrolled"]);
                Assert.Equal(run.AnchorUrl, (string)info["AnchorUrl"]);
                Assert.Equal(1, (int)run.Setting("DeviceOwnership"));
                Assert.Equal(-1, (int)run.Call(ServicePipe, "status")["data"]["Status"]);

                Assert.Equal(-1, (int)run.Call(ServicePipe, "unregister")["data"]["Status"]);
                Assert.Equal(-2, (int)run.Call(ServicePipe, "status")["data"]["Status"]);
                Assert.Equal(-2, (int)run.Call(ServicePipe, "unregister")["data"]["Status"]);
            }
        }

        [Fact]
        public void ConnectOpensASessionWhereTheUserAnswersTheEligibilityPrompt()
        {
            using (var run = new AgentRun("--acl FileTransfer"))
            using (var ui = run.Open(UiPipe))
            {
                run.Register();
                Assert.Equal(-1, (int)run.Call(ServicePipe, "connect")["data"]["Status"]);
                run.Console.WaitFor("[server] session open");

                // Denied: the tool is refused.
                run.Console.Send("tool FileManager");
                var prompt = ui.WaitForMessage("push", "view.ui.eligibility");
                // The prompt brings up the user interface: the client beside the agent is started (it cannot run under Mono).
                run.WaitForLog("Launched " + Path.Combine(Programs.Programs.TestDir, "VeltaLio.WPF.WindowsClient.exe"));
                ui.Send($"reply {prompt["sequence-number"]} {{\"Status\":1}}");
                Assert.Contains("NAK", run.Console.WaitFor("[tool] "));

                // The agent takes the refused tool out of its list only after the NAK has gone, by module id: a request
                // for the same tool right after the NAK would be taken out with it.
                Thread.Sleep(2000);

                // Approved: the technician is asked for the session PIN the agent set, and the tool starts on its own
                // bearer link, where it answers.
                Assert.Contains("ACK", run.StartTool(ui, "FileManager bearer"));
                run.Console.Send("send FileManager ListRequest FullPath=" + Path.GetTempPath());
                Assert.Contains("\"CommandResponse\":1", run.Console.WaitFor("[reply] ListResponse"));
            }
        }

        [Fact]
        public void RegistrationWithAnEmmIdStoresThePushHandleTheServiceSaved()
        {
            Programs.Programs.NewPackageStore();
            Programs.Programs.Main("VeltaLio.MSIX.Launcher", "install", LauncherTests.Bundle("1.0.0.0"));
            var handleFile = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}/Assist-NS/" +
                WindowsIdentity.GetCurrent().GetLoggedOnUserSid().Value + ".json";
            using (var run = new AgentRun())
            {
                // The agent runs the launcher beside it, which activates the service; their 0x8401 comes back whole.
                Assert.Equal(-1, (int)run.Register(emmId: "emm-1")["data"]["Status"]);
                run.WaitForLog("AcquirePushNotificationHandleTask Success: True");
                var saved = (string)JObject.Parse(File.ReadAllText(handleFile))["PushNotificationHandle"];
                Assert.StartsWith("https://", saved);
                Assert.Equal(saved, (string)run.Setting("PushNotificationHandle"));
            }

            var installed = new ModernAppManager().EnumerateAllPackages().Single().InstalledPath;
            File.AppendAllText(Path.Combine(installed, "AppxManifest.xml"), " ");
            using (var run = new AgentRun())
            {
                // A changed package fails the integrity check (34049): the service does not run, nothing is stored.
                run.Register(emmId: "emm-1", timeout: 3000);
                Assert.Contains("ModernAppStatus: 0X8501", run.WaitForLog("LaunchModernAppViaLauncher Failed"));
                Assert.Equal("", (string)run.Setting("PushNotificationHandle"));
            }
        }

        [Fact]
        public void PresentationPipeBringsUpTheUiAndGivesTheDeviceState()
        {
            using (var run = new AgentRun())
            {
                run.Register();
                Assert.Equal(-1, (int)run.Call(UiPipe, "launchui")["data"]["Status"]);
                var state = run.Call(UiPipe, "device.masterdata")["data"];
                Assert.Equal(run.AnchorUrl, (string)state["Device"]["AnchorUrl"]);
            }
        }

        [Fact]
        public void LogsAreSwitchedFoundAndExported()
        {
            using (var run = new AgentRun())
            using (var ui = run.Open(UiPipe))
            {
                ui.Send("view.setlogstatus {\"IsDebugEnabled\":true,\"DebugLogEnabledTime\":\"now\"}");
                Assert.True((bool)ui.WaitForMessage("push", "view.getlogstatus")["data"]["IsDebugEnabled"]);
                ui.Send("view.getlogstatus {}");
                Assert.True((bool)ui.WaitForMessage("reply", "view.getlogstatus")["data"]["IsDebugEnabled"]);

                ui.Send("view.ui.getlogsfolder {\"LogType\":1}");
                Assert.True(Directory.Exists((string)ui.WaitForMessage("reply", "view.ui.getlogsfolder")["data"]["FolderPath"]));
                ui.Send("view.exportlogfiles {\"NumberOfDays\":7}");
                Assert.True(File.Exists((string)ui.WaitForMessage("reply", "view.exportlogfiles")["data"]["DownloadFilePath"]));
            }
        }

        [Fact]
        public void ProxyCredentialsAreTakenOnlyWhenGiven()
        {
            using (var proxy = new CredentialProxy())
            using (var run = new AgentRun(proxy: proxy.Url))
            {
                // The first registration goes straight to the loopback server; the HTTP client it builds must take the
                // credentials given later.
                run.Register();
                Assert.Equal(-2, (int)run.Call(UiPipe, "view.ui.proxy")["data"]["Status"]);
                Assert.Equal(-1, (int)run.Call(UiPipe, "view.ui.proxy", "{\"UserName\":\"user\",\"Password\":\"secret\"}")["data"]["Status"]);
                Assert.Equal(-1, (int)run.Register(server: run.AnchorUrl.Replace("127.0.0.1", "anchor.test"))["data"]["Status"]);
                Assert.NotEqual(0, proxy.Passed);
            }
        }

        [Fact]
        public void AProxyAskingForCredentialsPromptsTheUserAndTheRequestIsRetriedWithTheAnswer()
        {
            using (var proxy = new CredentialProxy())
            using (var run = new AgentRun(proxy: proxy.Url))
            using (var ui = run.Open(UiPipe))
            {
                ui.Send("view.getlogstatus {}");
                ui.WaitForMessage("reply", "view.getlogstatus");
                var registration = Task.Run(() => run.Register(server: run.AnchorUrl.Replace("127.0.0.1", "anchor.test")));
                var prompt = ui.WaitForMessage("push", "view.ui.proxy");
                ui.Send($"reply {prompt["sequence-number"]} {{\"UserName\":\"user\",\"Password\":\"secret\"}}");
                Assert.Equal(-1, (int)registration.Result["data"]["Status"]);
                Assert.NotEqual(0, proxy.Passed);
            }
        }

        [Fact]
        public void ChatGoesBothWaysBetweenUserAndTechnician()
        {
            using (var run = new AgentRun())
            using (var ui = run.Open(UiPipe))
            {
                run.Register();
                run.Call(ServicePipe, "connect");
                run.Console.WaitFor("[server] session open");

                ui.Send("view.ui.chat {\"To\":1,\"MessageType\":1,\"Payload\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("hello technician")) + "\"}");
                Assert.EndsWith("text: hello technician", run.Console.WaitFor("[device] MESSAGE"));
                run.Console.Send("chat hello device user");
                Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("hello device user")), (string)ui.WaitForMessage("push", "view.ui.chat")["data"]["Payload"]);
            }
        }

        [Fact]
        public void PauseResumeAndToolDisconnectReachTheTechnician()
        {
            using (var run = new AgentRun("--acl ScreenView,FileTransfer", withDisplay: true))
            using (var ui = run.Open(UiPipe))
            {
                run.Register();
                run.Call(ServicePipe, "connect");
                run.Console.WaitFor("[server] session open");
                Assert.Contains("ACK", run.StartTool(ui, "RemoteControl"));
                // A second tool in the session is neither prompted for nor challenged.
                run.Console.Send("tool FileManager");
                Assert.Contains("ACK", run.Console.WaitFor("[tool] "));

                // The requests reach the technician even when nothing is streaming.
                foreach (var (action, request) in new[] { ("device.pause", "PauseStreamingRequest"), ("device.resume", "ResumeStreamingRequest") })
                {
                    ui.Send(action + " {\"Id\":0}");
                    Assert.Equal(-1, (int)ui.WaitForMessage("reply", action)["data"]["Status"]);
                    Assert.Contains("\"DisplayId\":0", run.Console.WaitFor("[tool 8001] " + request));
                }
                ui.Send("tool.disconnect {\"ToolId\":32774}");
                Assert.Equal(-1, (int)ui.WaitForMessage("reply", "tool.disconnect")["data"]["Status"]);
                run.Console.WaitFor("[tool 8006] DisconnectRequest");
            }
        }

        [Fact]
        public void RestoreRunEndsWhileAGpuPreferenceRunGoesOnAsTheAgent()
        {
            using (var run = new AgentRun(agentArguments: "-restoreDesktopSettings"))
            {
                Assert.True(run.Agent.WaitForExit(30000));
                Assert.Equal(0, run.Agent.ExitCode);
            }
            using (var run = new AgentRun(agentArguments: "-setGpuPreference"))
            {
                Assert.Equal(-2, (int)run.Call(ServicePipe, "status")["data"]["Status"]);
            }
        }

        [Fact]
        public void CloseAgentEndsTheAgent()
        {
            using (var run = new AgentRun())
            {
                Assert.Null(run.Call(ServicePipe, "closeagent", timeout: 3000));
                Assert.True(run.Agent.WaitForExit(30000));
                Assert.Equal(0, run.Agent.ExitCode);
            }
        }
    }
}
