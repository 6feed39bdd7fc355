/*
 * Serves local clients over TCP. It binds to the first address of localhost on the configured
 * port, accepts connections in a loop and handles each one on its own task. A request is UTF-8
 * JSON ending in "/f", and its CommandName routes it to the application license service, the
 * internal license manager or the serial repository. Some handlers report whether the socket
 * should be closed, because certain commands keep the connection open.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ElreNix.Interfaces;
using ElreNix.Interfaces.Services;
using ElreNix.Model;
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Base;
using ElreNix.Model.Messaging.Internal;
using ElreNix.Services.ApplicationLicenseManager;
using ElreNix.Services.Common;
using ElreNix.Services.SerialRepository;
using log4net;
using Newtonsoft.Json;


namespace ElreNix.Services.TcpListener
{
  public  class TcpLicenseManagerListener :ILicenseManagerListener
  {
      private readonly IApplicationLicenseManagerService applicationLicenseManagerService;
      private readonly IInternalLicenseManagerService internalLicenseManagerService;
      private readonly ISerialRepository serialRepository;
      private Socket socket;

      private readonly ILog logger = LogManager.GetLogger(typeof(TcpLicenseManagerListener));

      public TcpLicenseManagerListener()
      {
          applicationLicenseManagerService = new ApplicationLicenseManager.ApplicationLicenseManager();
          internalLicenseManagerService = new InternalLicenseManager.InternalLicenseManager();
          serialRepository = new SerialRepository.SerialRepository();
      }


      /// <summary>
        /// Runs listener
        /// </summary>
      public  void StartListen()
      {
          try
          {
              logger.Info("Start listen");
              socket?.Close();

              // Uses whichever address the resolver lists first for "localhost", so the socket's
              // address family, IPv4 or IPv6, follows that entry.
              IPHostEntry ipHostInfo = Dns.GetHostEntry("localhost");
              IPAddress ipAddress = ipHostInfo.AddressList[0];
              var localEndPoint = new IPEndPoint(ipAddress, Configuration.ListeningPort);

              socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
              socket.Bind(localEndPoint);
              // Sets a backlog of 10 pending connections waiting to be accepted.
              socket.Listen(10);

              // Blocks the calling thread while the socket accepts and returns only by an
              // exception, such as the one Accept throws after StopListen closes the socket.
              ListeningLogic();
          }
          catch (Exception e)
          {
              logger.Error(e,e);
              // Restarts a listener that was listening and not stopped; one that could not bind gives up.
              if (socket != null && socket.IsBound)
              {
                  StartListen();
              }
          }
      }

      public  void StopListen()
      {
          if (socket == null)
          {
              return;
          }

          // The field is cleared before Close, so the Accept failure this causes finds socket null
          // in StartListen's catch and the listener is not restarted.
          var listening = socket;
          socket = null;
          listening.Close();
      }

      private  void ListeningLogic()
      {
          while (true)
          {
              // From here on the accepted socket belongs to its task, and the loop goes straight
              // back to Accept without waiting.
              Socket handler = socket.Accept();

              Task.Factory.StartNew(() =>
              {
                  try
                  {
                      byte[] bytes = new Byte[1024];
                      var received = new MemoryStream();
                      String data = string.Empty;
                      int bytesRec;
                      // Reads up to the request's "/f" end mark, or until the client closes its side.
                      while (!data.EndsWith("/f") && (bytesRec = handler.Receive(bytes)) > 0)
                      {
                          received.Write(bytes, 0, bytesRec);
                          // The whole buffer is decoded again on every read, so a multi-byte UTF-8
                          // character split across two reads is decoded whole.
                          data = Encoding.UTF8.GetString(received.ToArray());
                      }

                      HandleRequest(handler, data);
                  }
                  catch (Exception e)
                  {
                      logger.Error(e.Message, e);

                      // On any failure, the client is sent a LicenseManagerError built from the
                      // exception before the socket is closed.
                      HandlerHelper.SendMessageToClient(handler, new LicenseManagerError(e));
                      handler.Shutdown(SocketShutdown.Both);
                      handler.Close();
                  }
              });
              
          }
      }

      /// <summary>
      /// The data is first read as an ApplicationRequest only to get CommandName; commands that
      /// need more fields deserialize the same text again as their own type. socketShutdown starts
      /// as true, while CheckLicense, CheckUpdateLicense and GetProxy return whether to close, so a
      /// false return leaves the socket open for that service.
      /// </summary>
      private void HandleRequest(Socket handler, string data)
      {
          ApplicationRequest request = DeserializeRequest<ApplicationRequest>(data);

          bool socketShutdown = true;
          switch (request.CommandName)
          {
              case "CheckLicense":
              {
                  socketShutdown = applicationLicenseManagerService.CheckLicense(handler, request);
                 break;
              }
              case "CheckUpdateLicense":
              {
                  socketShutdown = applicationLicenseManagerService.CheckUpdateLicense(handler, request);
                 break;
              }
             case "RegisterApplication":
              {
                  var svcRequest = DeserializeRequest<RegisterApplicationRequest>(data);
                  var response = internalLicenseManagerService.RegisterApplication(svcRequest);
                  HandlerHelper.SendMessageToClient(handler, response);
                  break;
              }

            case "GetLicenses":
              {
                  var response = internalLicenseManagerService.GetLicenses();
                  HandlerHelper.SendMessageToClient(handler, response);
                  break;
              }
            case "RevokeLicense":
              {
                  var response = internalLicenseManagerService.RevokeLicense(request);
                  HandlerHelper.SendMessageToClient(handler, response);
                  break;
              }
            case "SaveSerial":
              {
                  var svcRequest = DeserializeRequest<SaveSerialRequest>(data);
                  var response = internalLicenseManagerService.SaveSerial(svcRequest);
                  HandlerHelper.SendMessageToClient(handler, response);
                  break;
              }
            case "GetSerial":
              {
                  string licenseKey = serialRepository.GetSerial();
                  // Credentials are stored as "user/pass", and only the part before the first
                  // slash is sent, e.g. "user". A plain serial or "" is sent unchanged.
                  if (licenseKey.Contains("/"))
                  {
                      licenseKey =licenseKey.Split('/')[0];
                  }
         
                  HandlerHelper.SendMessageToClient(handler, new ApplicationResponse()
                  {
                      ResponseType = Model.Messaging.Applications.Enum.ResponseType.Success,
                      Message = licenseKey
                  });
                  break;
              }
            case "GetProxy":
                {
                  socketShutdown = applicationLicenseManagerService.GetProxy(handler);
                  break;
              }
            case "OpenUI":
              {
                  // OpenUI sends no reply; the socket is still closed below.
                  applicationLicenseManagerService.OpenGui(request);
                  break;
              }
            default:
                 HandlerHelper.SendMessageToClient(handler, new LicenseManagerError("Command doesn't exist"));
                 break;
          }

          if (!socketShutdown)
          {
              return;
          }

          handler.Shutdown(SocketShutdown.Both);
          handler.Close();
      }

      /// <summary>
      /// Removes every "/f" in the text, not only the end mark, before parsing the JSON; e.g.
      /// {"CommandName":"GetSerial"}/f becomes {"CommandName":"GetSerial"}.
      /// </summary>
      private T DeserializeRequest<T>(string data)
      {
          var sb = new StringBuilder(data);
          sb.Replace("/f", string.Empty);
          return JsonConvert.DeserializeObject<T>(sb.ToString());
      }
  }
}
