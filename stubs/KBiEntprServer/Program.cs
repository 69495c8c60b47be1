// Stand-in for the application server: dotnet run --project stubs/KBiEntprServer -- <port> [idle-seconds]
using System;
using System.Threading;

namespace KBiEntprServer
{
    class Program
    {
        static void Main(string[] args)
        {
            int idleSeconds = args.Length > 1 ? int.Parse(args[1]) : 0;
            var listener = new Listener(int.Parse(args[0]), idleSeconds);
            Console.WriteLine("Listening on net.tcp://127.0.0.1:" + listener.Port + "/KBiEntprWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
