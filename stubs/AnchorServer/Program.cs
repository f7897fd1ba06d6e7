// Stand-in for the enrollment ("anchor") server (see AnchorServer.cs) with its support server, and the technician's
// console on that support server (stubs/SupportServer). Usage:
//   AnchorServer.exe [--port N] [--enrollment ID:PIN]... [--acl Name,Name...] [--pin PIN] [command]...
// It prints its URL (the agent's AnchorUrl setting, the registration's server) and then each session PIN a device
// sets, for the technician. More enrollments can be given on stdin, one "enrollment ID PIN" a line. The console
// commands, on the command line (run once a session is open) or on stdin, one a line:
//   tool <module> [bearer]                  ask for a tool (module: FileManager, RemoteShell, RemoteControl or 0x8006 …)
//   send <module> <Class> [Name=value]...   send a bearer message of the tool's message classes, print the reply
//   close <module>                          close a tool
//   chat <text>                             send a chat message
//   query                                   ask for the device information and capabilities
//   bye                                     end the session
// A PIN challenge is answered with --pin the first time, otherwise with a PIN read from stdin.
using System;
using System.Linq;
using System.Threading;
using VeltaLio.Auth;
using VeltaLio.Stubs.SupportServer;

namespace VeltaLio.Stubs.AnchorServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 0;
            string[] acl = null;
            string pin = null;
            var enrollments = new System.Collections.Generic.List<string[]>();
            var commands = new System.Collections.Generic.List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                    port = int.Parse(args[++i]);
                else if (args[i] == "--enrollment" && i + 1 < args.Length)
                    enrollments.Add(args[++i].Split(new[] { ':' }, 2));
                else if (args[i] == "--acl" && i + 1 < args.Length)
                    acl = args[++i].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                else if (args[i] == "--pin" && i + 1 < args.Length)
                    pin = args[++i];
                else
                    commands.Add(args[i]);
            }

            using (var server = new AnchorServer(port, acl))
            {
                foreach (var enrollment in enrollments.Where(e => e.Length == 2))
                    server.AddEnrollment(enrollment[0], enrollment[1]);
                server.SessionAuthTokenSet += (handle, moduleId, sessionPin) =>
                    Console.WriteLine($"session PIN: {sessionPin} (session {handle}, module 0x{moduleId:X})");
                var technician = new Technician(server.Sessions);
                technician.PinSource = challenge =>
                {
                    var answer = GetPin(challenge, pin);
                    pin = null;
                    return answer;
                };
                Console.WriteLine("anchor url: " + server.Url);

                if (commands.Count > 0)
                {
                    WaitForSession(server.Sessions);
                    foreach (var command in commands)
                        Run(technician, command);
                }

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 3 && words[0] == "enrollment")
                        server.AddEnrollment(words[1], words[2]);
                    else if (words.Length > 0)
                    {
                        WaitForSession(server.Sessions);
                        Run(technician, line);
                    }
                }
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        private static void WaitForSession(SessionServer sessions)
        {
            if (!sessions.IsSessionOpen)
                Console.WriteLine("waiting for the agent's session");
            while (!sessions.IsSessionOpen)
                Thread.Sleep(200);
        }

        private static void Run(Technician technician, string command)
        {
            try
            {
                technician.RunAsync(command).Wait();
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.GetBaseException().Message);
            }
        }

        /// <summary>
        /// A PIN the host originates is the one the technician tells the device user; otherwise the technician
        /// enters the session PIN the device set (printed above).
        /// </summary>
        private static string GetPin(PinChallengeRequest challenge, string pin)
        {
            if (pin == null)
            {
                Console.Write(challenge.PinOriginator == PinOriginator.Host ? "PIN to give the device user: " : "session PIN: ");
                pin = Console.ReadLine();
            }
            else if (challenge.PinOriginator == PinOriginator.Host)
            {
                Console.WriteLine("PIN to give the device user: " + pin);
            }
            return string.IsNullOrEmpty(pin) ? null : pin;
        }
    }
}
