// Stand-in for the support server and the technician's console (see SessionServer.cs and
// Technician.cs). Usage:
//   SupportServer.exe [--port N] [--pin PIN] [command]...
// It prints a session handle for the agent, waits for the agent's session to open, runs the
// commands given on the command line, then reads more from stdin, one per line:
//   tool <module> [bearer]          ask for a tool (module: FileManager, RemoteShell, RemoteControl or 0x8006 …)
//   send <module> <Class> [Name=value]...   send a bearer message of the tool's message classes, print the reply
//   close <module>                  close a tool
//   chat <text>                     send a chat message
//   query                           ask for the device information and capabilities
//   bye                             end the session
// A PIN challenge is answered with --pin, or with a PIN read from stdin.
using System;
using System.Linq;
using System.Threading;
using VeltaLio.Auth;

namespace VeltaLio.Stubs.SupportServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 0;
            string pin = null;
            var commands = args.ToList();
            for (int i = 0; i < commands.Count - 1; i++)
            {
                if (commands[i] == "--port" || commands[i] == "--pin")
                {
                    if (commands[i] == "--port")
                        port = int.Parse(commands[i + 1]);
                    else
                        pin = commands[i + 1];
                    commands.RemoveRange(i--, 2);
                }
            }

            using (var server = new SessionServer(port))
            {
                // --pin answers the first challenge; a later one (the PIN was refused) asks stdin.
                var technician = new Technician(server);
                technician.PinSource = challenge =>
                {
                    var answer = GetPin(challenge, pin);
                    pin = null;
                    return answer;
                };
                Console.WriteLine("session handle: " + server.CreateHandle());
                while (!server.IsSessionOpen)
                    Thread.Sleep(200);

                foreach (var command in commands)
                    technician.RunAsync(command).Wait();
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    try
                    {
                        technician.RunAsync(line).Wait();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("error: " + e.GetBaseException().Message);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// A PIN the host originates is the one the technician tells the device user; otherwise
        /// the technician enters the PIN the device side gave.
        /// </summary>
        private static string GetPin(PinChallengeRequest challenge, string pin)
        {
            if (pin == null)
            {
                Console.Write(challenge.PinOriginator == PinOriginator.Host ? "PIN to give the device user: " : "PIN from the device: ");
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
