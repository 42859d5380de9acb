// Stand-in for the store (delivery services) server: starts the server with the port and data file from its settings.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace StoreServer
{
    public static class Program
    {
        /// <summary>
        /// StoreServer.exe [port [data file]]; without arguments both come from the app.config.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"] ?? "0");
            string dataFile = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["DataFile"] ?? "store.xml";
            var server = new Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataFile));
            server.Start(port);
            Console.WriteLine("Store server at {0}/discovery", server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
