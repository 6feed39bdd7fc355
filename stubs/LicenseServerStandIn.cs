// A stand-in for the licence server that the service calls, not the real server: a licence
// server can't be had here, so this one refuses every request, with a refusal status and an
// ErrorResponse body.
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElreNix.Model.Messaging.Remote.Api;
using Newtonsoft.Json;

namespace ElreNix.LicenseServerStandIn
{
    public class LicenseServerStandIn
    {
        public const string DefaultAddress = "http://localhost:6001/";

        /// <summary>
        /// Starts refusing at the address (an HttpListener prefix); stop the returned listener to
        /// end it.
        /// </summary>
        public static HttpListener Start(string address)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Factory.StartNew(() => Serve(listener), TaskCreationOptions.LongRunning);
            return listener;
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                var error = new ErrorResponse
                {
                    Error = "invalid_grant",
                    ErrorDescription = $"The licence server refuses {context.Request.HttpMethod} {context.Request.Url.AbsolutePath}."
                };
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(error));
                context.Response.StatusCode = (int) HttpStatusCode.BadRequest;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : DefaultAddress;
            Start(address);
            Console.WriteLine("Licence server stand-in refusing every request at " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
