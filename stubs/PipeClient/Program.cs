// Stand-in for the agent's IPC peers that are not in this repo or cannot run here: the Windows service (on the
// agent's service pipe) and the WPF client (on its presentation pipe). Usage:
//   PipeClient.exe <pipe name> [--timeout MS] [--listen MS] [<action> [<JSON data>]]
// It connects to the pipe through the project's own WindowsPipeClient, sends the action with the data and prints
// the reply ("reply: <message>", or "no reply" after the timeout, 5000 ms by default). Without an action on the
// command line, the actions come on stdin, one "<action> [<JSON data>]" a line, until its end. Messages the agent pushes are printed as "push: <message>" while it runs;
// --listen keeps it running that long after the last action. A prompt the agent pushes and waits on is answered, as
// the user would, by the stdin line "reply <its sequence-number> [<JSON data>]". Built and signed like the repo's programs, so the
// agent's peer check admits it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VeltaLio.Net;
using VeltaLio.Windows.Net.Pipes;

namespace VeltaLio.Stubs.PipeClient
{
    public static class Program
    {
        private static readonly object Output = new object();
        private static readonly ConcurrentDictionary<int, JMessage> Pushes = new ConcurrentDictionary<int, JMessage>();

        public static int Main(string[] args)
        {
            int timeout = 5000, listen = 0, next = 1;
            for (; next + 1 < args.Length && args[next].StartsWith("--"); next += 2)
            {
                if (args[next] == "--timeout")
                    timeout = int.Parse(args[next + 1]);
                else if (args[next] == "--listen")
                    listen = int.Parse(args[next + 1]);
            }
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: PipeClient.exe <pipe name> [--timeout MS] [--listen MS] [<action> [<JSON data>]]");
                return 2;
            }

            using (var client = new WindowsPipeClient())
            {
                client.Received += (sender, message) =>
                {
                    Pushes[message.SequenceNumber] = message;
                    Print("push: " + JsonConvert.SerializeObject(message));
                };
                client.Disconnected += (sender, e) => Print("disconnected");
                if (!client.Connect(".", args[0], timeout))
                {
                    Print("not connected: " + args[0]);
                    return 1;
                }
                client.Receive();

                if (next < args.Length)
                {
                    Send(client, args[next], next + 1 < args.Length ? args[next + 1] : null, timeout);
                }
                else
                {
                    string line;
                    while ((line = Console.In.ReadLine()) != null)
                    {
                        var words = line.Trim().Split(new[] { ' ' }, 2);
                        if (words[0] == "reply" && words.Length > 1)
                            Reply(client, words[1]);
                        else if (words[0].Length > 0)
                            Send(client, words[0], words.Length > 1 ? words[1] : null, timeout);
                    }
                }
                Thread.Sleep(listen);
            }
            return 0;
        }

        private static void Send(WindowsPipeClient client, string action, string data, int timeout)
        {
            var message = new JMessage { Action = action };
            if (!string.IsNullOrWhiteSpace(data))
                message.Data = JObject.Parse(data);
            var reply = client.SendWaitAsync(message, timeout).GetAwaiter().GetResult();
            Print(reply == null ? "no reply: " + action : "reply: " + JsonConvert.SerializeObject(reply));
        }

        private static void Reply(WindowsPipeClient client, string words)
        {
            var sequenceAndData = words.Trim().Split(new[] { ' ' }, 2);
            if (!int.TryParse(sequenceAndData[0], out var sequenceNumber) || !Pushes.TryRemove(sequenceNumber, out var push))
            {
                Print("no push: " + sequenceAndData[0]);
                return;
            }
            var response = push.CreateResponse();
            if (sequenceAndData.Length > 1)
                response.Data = JObject.Parse(sequenceAndData[1]);
            client.SendAsync(response).GetAwaiter().GetResult();
            Print("replied: " + JsonConvert.SerializeObject(response));
        }

        private static void Print(string text)
        {
            lock (Output)
                Console.WriteLine(text);
        }
    }
}
