// Stand-in for the Widetek scanner: starts the ScannerServer on 127.0.0.1.
using System;

namespace WidetekScanner
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: WidetekScanner <port> <png file>");
                return 1;
            }
            using (var server = new ScannerServer(port, args[1]))
            {
                server.Start();
                Console.WriteLine("Scanner stand-in at http://127.0.0.1:" + port + "/cgi/ (Enter stops it)");
                // Without a console (input at its end) it runs until it is killed.
                if (Console.ReadLine() == null)
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
