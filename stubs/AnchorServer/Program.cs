// Stand-in for the enrollment ("anchor") server (see AnchorServer.cs). Usage:
//   AnchorServer.exe [--port N] [--enrollment ID:PIN]... [--acl Name,Name...]
// It prints its URL (the agent's AnchorUrl setting, the registration's server) and then each session PIN a device
// sets, for the technician. More enrollments can be given on stdin, one "enrollment ID PIN" a line.
using System;
using System.Linq;
using System.Threading;

namespace VeltaLio.Stubs.AnchorServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 0;
            string[] acl = null;
            var enrollments = new System.Collections.Generic.List<string[]>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--enrollment")
                    enrollments.Add(args[i + 1].Split(new[] { ':' }, 2));
                else if (args[i] == "--acl")
                    acl = args[i + 1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            using (var server = new AnchorServer(port, acl))
            {
                foreach (var enrollment in enrollments.Where(e => e.Length == 2))
                    server.AddEnrollment(enrollment[0], enrollment[1]);
                server.SessionAuthTokenSet += (handle, moduleId, pin) =>
                    Console.WriteLine($"session PIN: {pin} (session {handle}, module 0x{moduleId:X})");
                Console.WriteLine("anchor url: " + server.Url);

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 3 && words[0] == "enrollment")
                        server.AddEnrollment(words[1], words[2]);
                    else if (words.Length > 0)
                        Console.WriteLine("commands: enrollment ID PIN");
                }
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
