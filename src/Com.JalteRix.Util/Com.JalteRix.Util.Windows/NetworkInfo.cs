/*
 * Provides static network checks: the local host's DNS name, whether a TCP port is free, a search
 * for the next free port, a bind test and a ping. IsTcpPortAvailable inspects the system's active
 * TCP listener and connection tables, and GetAvailableTcpPort calls it repeatedly, walking upward
 * through the range set by MIN_PORT and MAX_PORT. DoPing sends one ICMP echo and returns a
 * PingStatus that pairs a numeric status with a readable message, turning failures into values
 * instead of exceptions.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Windows
{
    public class NetworkInfo
    {
        /// <summary>
        /// Both bounds are inclusive, so ports below 1024 are never reported as available.
        /// </summary>
        public readonly static int MIN_PORT = 1024;
        public readonly static int MAX_PORT = 65535;

        /// <summary>
        /// Status holds the reply's IPStatus as an int after a ping, or an exception's HResult when
        /// the send failed.
        /// </summary>
        public class PingStatus
        {
            public int Status { get; private set; }
            public string Message { get; private set; }

            public PingStatus(int status, string message)
            {
                Status = status;
                Message = message;
            }
        }
        public static String GetMachineNameFQDN()
        {
            // Resolves the literal name "LocalHost" through DNS and returns the host name from
            // that entry.
            var hostEntry = System.Net.Dns.GetHostEntry("LocalHost");
            return hostEntry.HostName;
        }

        public static bool IsTcpPortAvailable(int port)
        {
            // A port outside the range is rejected without querying the system tables.
            if (port < MIN_PORT || port > MAX_PORT)
            {
                return false;
            }
            try
            {
                // Evaluate current system TCP connections. This is the same information provided
                // by the netstat command line application, just in .Net strongly-typed object
                // form.  We will look through the list, and if our port we would like to use
                // in our TcpClient is occupied, we will return false.
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                // A listener on this port at any local address makes the port unavailable.
                var listeners = ipGlobalProperties.GetActiveTcpListeners().Where(x =>
                {
                    return (x.Port == port);
                });
                if (listeners != null && listeners.Count() > 0)
                {
                    Log.Util.DebugFormat("TCP Port {0} not available. Found listener on address {1}", port, listeners.First().Address);
                    return false;
                }

                // A connection whose local endpoint already uses the port also blocks it, even
                // when no listener is shown.
                var connections = ipGlobalProperties.GetActiveTcpConnections().Where(c => {
                    return (c.LocalEndPoint.Port == port);
                });
                if (connections != null && connections.Count() > 0)
                {
                    Log.Util.DebugFormat("TCP Port {0} not available. Found connection on address {1}", port, connections.First().LocalEndPoint.Address);
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Util.Error(e, "Get TCP connection info failed");
                // If the tables cannot be read, the port counts as unavailable, so
                // GetAvailableTcpPort moves on to the next one.
                return false;
            }
            return true;
        }



        /// <summary>
        /// Loops from the given requestedPort up to MAX_PORT for an available port for a TCP connection.
        /// </summary>
        /// <param name="requestedPort"></param>
        /// <returns>The first farest port available for TCP connections</returns>
        public static int GetAvailableTcpPort(int requestedPort)
        {
            int port = requestedPort;
            // Requests below MIN_PORT start the search at MIN_PORT, so a request for 80 starts at
            // 1024.
            if (port < MIN_PORT)
            {
                port = MIN_PORT;
            }
            while (!NetworkInfo.IsTcpPortAvailable(port))
            {
                port++;
                // When every port from the start up to 65535 is busy, the result is -1. For
                // example, a start of 65535 that is busy steps to 65536, which exceeds MAX_PORT.
                if (port > MAX_PORT)
                {
                    port = -1;
                    break;
                }
            }
            return port;
        }
        public static bool TryTcpListener(int port)
        {
            try
            {
                // Unlike IsTcpPortAvailable, this binds the port for a moment. Only a
                // SocketException is turned into false; any other exception reaches the caller.
                System.Net.Sockets.TcpListener tcpListener = System.Net.Sockets.TcpListener.Create(port);
                tcpListener.Start();
                tcpListener.Stop();
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                Log.Util.WarnFormat(ex, "Could not start TCP listener on port {0}. ErrorCode: {1}", port, ex.ErrorCode);
                return false;
            }
            return true;
        }

        public static PingStatus DoPing(String address, int timeout=120)
        {
            try
            {
                using (var pingClient = new Ping())
                {
                    // Pinging behaves a little bit different than PING / ping.exe --> Examples show various options ...
                    PingOptions pingOptions = new PingOptions() { DontFragment = true };
                    String data = "ScriptRunner test ping test data";
                    byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);

                    // The timeout is in milliseconds, and the fixed ASCII payload is sent with
                    // DontFragment set.
                    PingReply pingReply = pingClient.Send(address, timeout, buffer, pingOptions);
                    string message;
                    if (((IPStatus)pingReply.Status) == IPStatus.Success)
                    {
                        message = string.Format("{0}: {1} RoundTrip {2} ms", address, pingReply.Address, pingReply.RoundtripTime);
                    }
                    else
                    {
                        message = string.Format("{0}: {1} {2} ({3})", address, pingReply.Address, pingReply.Status, (int)pingReply.Status);
                    }
                    return new PingStatus((int)pingReply.Status, message);
                }
            }
            catch (PingException pe)
            {
                // The message starts from the text of the inner exceptions and adds the HResult in
                // hex. When the cause is a SocketException, it also adds the socket error code and
                // the native code.
                string message = Logging.ILog.GetInnerExceptionsString(pe);
                System.Net.Sockets.SocketException se = pe.InnerException as System.Net.Sockets.SocketException;
                if (se != null)
                {
                    message = string.Format("{0}: 0x{1} {2} ({3}): {4}", address, pe.HResult.ToString("x"), se.SocketErrorCode, se.NativeErrorCode, message);
                }
                else
                {
                    message = string.Format("{0}: 0x{1} {2}", address, pe.HResult.ToString("x"), message);
                }
                return new PingStatus((int)pe.HResult, message);
            }
            catch (Exception e)
            {
                // Any other failure is also returned as a status, with the address and hex HResult
                // as the message prefix.
                return new PingStatus((int)e.HResult, Logging.ILog.GetInnerExceptionsString(e, address + " 0x" + e.HResult.ToString("x")));
            }
        }
    }
}
