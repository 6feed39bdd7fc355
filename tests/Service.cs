using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ElreNix.LicenseServerStandIn;
using ElreNix.Model;
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Base;
using ElreNix.Model.Storing;
using ElreNix.Services.LicensesRepository;
using ElreNix.Services.TcpListener;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElreNix.Tests
{
    /// <summary>
    /// The service's listener on localhost:6000, started once, and the licence-server stand-in.
    /// Reset clears the data folder's stored state before a test.
    /// </summary>
    public static class Service
    {
        private static HttpListener standIn;

        public static readonly TcpLicenseManagerListener Listener = new TcpLicenseManagerListener();

        public static Thread ListenerThread { get; private set; }

        static Service()
        {
            StartListener();
        }

        public static void StartListener()
        {
            ListenerThread = new Thread(Listener.StartListen) {IsBackground = true};
            ListenerThread.Start();
            // Polls by connecting, up to 50 attempts 100 ms apart (about five seconds), and
            // returns on the first accepted connection. If none succeeds it returns without error,
            // and the tests' own connects fail instead.
            for (var attempt = 0; attempt < 50; attempt++)
            {
                try
                {
                    new TcpClient("localhost", Configuration.ListeningPort).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static void Reset(bool licenceServerUp = true)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.DataFolderName);
            foreach (var file in new[] {"licenses.dat", "serial.dat", "credentials.dat", "proxy.dat"})
            {
                File.Delete(Path.Combine(folder, file));
            }

            if (licenceServerUp && standIn == null)
            {
                standIn = LicenseServerStandIn.LicenseServerStandIn.Start(System.Configuration.ConfigurationManager.AppSettings["BaseServerAdress"]);
            }
            else if (!licenceServerUp && standIn != null)
            {
                standIn.Close();
                standIn = null;
            }
        }

        public static void Store(LicenseInformation license)
        {
            var repository = new LocalLicensesRepository();
            repository.AddNew(license);
            repository.SaveChanges();
        }

        /// <summary>
        /// A client that reads the service's "/f"-ended replies one at a time; null once the
        /// service has closed the socket.
        /// </summary>
        public class Client : IDisposable
        {
            private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            private string pending = string.Empty;

            public Client(BaseRequest request)
            {
                // A reply slower than 20 seconds makes Receive throw instead of hanging the test.
                socket.ReceiveTimeout = 20000;
                socket.Connect(IPAddress.Loopback, Configuration.ListeningPort);
                // Each request is JSON followed by the "/f" terminator that marks where a message
                // ends.
                socket.Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request) + "/f"));
            }

            public ApplicationResponse Next()
            {
                var buffer = new byte[1024];
                int received;
                // Keeps reading until the text holds a terminator or the peer closes, which makes
                // Receive return 0.
                while (!pending.Contains("/f") && (received = socket.Receive(buffer)) > 0)
                {
                    pending += Encoding.UTF8.GetString(buffer, 0, received);
                }

                var end = pending.IndexOf("/f", StringComparison.Ordinal);
                if (end < 0)
                {
                    return null;
                }

                var message = pending.Substring(0, end);
                // Text after the terminator is kept. If two replies arrive in one read, e.g.
                // "{a}/f{b}/f", the next call returns {b} without receiving.
                pending = pending.Substring(end + 2);
                return JsonConvert.DeserializeObject<ApplicationResponse>(message);
            }

            public void Dispose()
            {
                socket.Close();
            }
        }
    }
}
