// Replaces the ordering service's web API: dotnet run --project stubs/TrnServer -- DATA.json http://127.0.0.1:5085/
using System;
using System.Threading;

namespace TrnServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var server = new Server(args[0], args[1]))
            {
                server.Start();
                Console.WriteLine($"Serving {args[0]} on {args[1]}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
