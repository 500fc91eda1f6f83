// Console start of the note server replacement: StubServer [--port N] mail:password ...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Stubs.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = StubServer.DefaultPort;
            List<string> users = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else
                {
                    users.Add(args[i]);
                }
            }
            if (users.Count == 0)
            {
                Console.Error.WriteLine("usage: StubServer [--port N] mail:password ...");
                return 1;
            }
            using (StubServer server = new StubServer(port, users.ToArray()))
            using (ManualResetEvent stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                server.Start();
                Console.WriteLine("StubServer listening on {0} (files in {1})", server.BaseUrl, server.DataDirectory);
                stop.WaitOne();
            }
            return 0;
        }
    }
}
