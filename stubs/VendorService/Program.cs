// Stand-in for the vendor's web service that Helper/WebApiHelper.cs calls: runs VendorServer until
// Ctrl+C. Usage: VendorService <port> <latestVersion>, e.g. VendorService 5080 2.9
using System;
using System.Globalization;
using System.Threading;

namespace VendorService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port)
                || !double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double latestVersion))
            {
                Console.Error.WriteLine("Usage: VendorService <port> <latestVersion>");
                return 2;
            }
            using (ManualResetEvent stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                using (VendorServer.Start(port, latestVersion))
                {
                    Console.WriteLine("Listening on http://127.0.0.1:" + port + "/ (LatestVersion " + latestVersion.ToString(CultureInfo.InvariantCulture) + "); Ctrl+C stops.");
                    stop.WaitOne();
                }
            }
            return 0;
        }
    }
}
