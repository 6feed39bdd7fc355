using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace ElreNix.Services.Common
{
    public class HandlerHelper
    {
        /// <summary>
        /// Sends the message as JSON followed by "/f", the end mark that clients read up to.
        /// </summary>
        public static void SendMessageToClient(Socket handler, object message)
        {
            handler.Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message) + "/f"));
        }
    }
}
