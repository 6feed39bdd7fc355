using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ElreNix.Model.Messaging.Base;
using Newtonsoft.Json;

namespace ElreNix.Model.ClientModel
{
	/// <summary>
	/// Client side of the licence service protocol: one JSON request ended by "/f", one JSON reply
	/// ended by "/f".
	/// </summary>
	public class LMClient
	{
		private const string EndOfMessage = "/f";

		/// <summary>
		/// Throws SocketException when the service doesn't accept the connection.
		/// </summary>
		public static T SendMessageFromSocket<T>(BaseRequest request)
		{
			var ipAddress = Dns.GetHostEntry("localhost").AddressList[0];
			using (var socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
			{
				socket.Connect(new IPEndPoint(ipAddress, Configuration.ListeningPort));
				socket.Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request) + EndOfMessage));

				var reply = new MemoryStream();
				var buffer = new byte[1024];
				var text = string.Empty;
				int received;
				while (!text.Contains(EndOfMessage) && (received = socket.Receive(buffer)) > 0)
				{
					reply.Write(buffer, 0, received);
					text = Encoding.UTF8.GetString(reply.ToArray());
				}

				var end = text.IndexOf(EndOfMessage);
				return JsonConvert.DeserializeObject<T>(end < 0 ? text : text.Substring(0, end));
			}
		}
	}
}
