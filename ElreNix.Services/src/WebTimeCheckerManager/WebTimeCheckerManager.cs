/*
 * Fetches the current time from the NIST daytime service on TCP port 13, waiting at most 2000 ms
 * to connect. It makes at most two attempts and returns DateTime.MinValue when both fail.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using ElreNix.Interfaces.Services;
using log4net;

namespace ElreNix.Services.WebTimeCheckerManager
{
    public class WebTimeCheckerManager : ITimeCheckerService
    {
        public DateTime GetRealDateTime()
        {
            var time = DateTime.MinValue;

            // DateTime.MinValue marks a failed attempt, so a second attempt runs only if the first
            // fails.
            for (int attempt = 0; time== DateTime.MinValue && attempt < 2; attempt++)
            {
                time = ReturnTime();
            }

            return  time;
        }

        private DateTime ReturnTime()
        {
            var time = DateTime.MinValue;
            TcpClient tcpClient = null;
            try
            {
                tcpClient = new TcpClient();


                // Connect to the server (at port 13) and get the response
                if (!tcpClient.ConnectAsync("time.nist.gov", 13).Wait(2000))
                {
                    return time;
                }

                using (StreamReader sr = new StreamReader(tcpClient.GetStream()))
                {
                    // Parses the 17 characters starting at index 7 with the pattern "yy-MM-dd
                    // HH:mm:ss". A shorter or differently formatted reply throws and ends as
                    // MinValue in the catch, and a parsed result has DateTimeKind Unspecified.
                    time = DateTime.ParseExact(sr.ReadToEnd().Substring(7, 17), "yy-MM-dd HH:mm:ss",
                        CultureInfo.InvariantCulture);
                }

                return time;

            }
            catch (Exception)
            {
                return time;
            }
            finally
            {
                tcpClient?.Close();
            }
        }
    }
}
