// Stand-in for Apewer's NetworkUtility and its HTTP result, written from the callers in Prirelin.Wpf.Barcodes and MesKeeper:
// HTTP requests that never throw, listening TCP ports, socket reads and MIME types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Apewer
{

    /// <summary>Result of an HTTP request: the status code as text, the body, or the exception that stopped it.</summary>
    public class HttpResult
    {
        public string ResponseStatus { get; set; }
        public byte[] ResponseData { get; set; } = new byte[0];
        public Exception Exception { get; set; }
    }

    public static class NetworkUtility
    {

        public static HttpResult HttpGet(string url, int timeout = 30000) => Http("GET", url, null, timeout, null);

        public static HttpResult HttpPost(string url, string data, int timeout = 30000, string type = "application/x-www-form-urlencoded")
            => Http("POST", url, data == null ? new byte[0] : Encoding.UTF8.GetBytes(data), timeout, type);

        private static HttpResult Http(string method, string url, byte[] body, int timeout, string type)
        {
            var result = new HttpResult();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Proxy = null;
                if (timeout > 0) request.Timeout = request.ReadWriteTimeout = timeout;
                if (body != null)
                {
                    request.ContentType = type;
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                }
                HttpWebResponse response;
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException ex) when (ex.Response is HttpWebResponse)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                using (response)
                using (var stream = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    result.ResponseStatus = ((int)response.StatusCode).ToString();
                    stream.CopyTo(memory);
                    result.ResponseData = memory.ToArray();
                }
            }
            catch (Exception ex) { result.Exception = ex; }
            return result;
        }

        /// <summary>Ports of the TCP listeners on this machine.</summary>
        public static int[] ActiveTcpPorts()
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(x => x.Port).Distinct().ToArray();
        }

        /// <summary>Receives at most max bytes; empty when nothing arrived, the peer closed or the socket failed.</summary>
        public static byte[] Receive(Socket socket, int max = 1024)
        {
            if (socket == null) return new byte[0];
            try
            {
                var buffer = new byte[max > 0 ? max : 1024];
                var count = socket.Receive(buffer);
                var result = new byte[count];
                Array.Copy(buffer, result, count);
                return result;
            }
            catch (SocketException) { return new byte[0]; }
            catch (ObjectDisposedException) { return new byte[0]; }
        }

        /// <summary>False for a null or closed socket, or one whose peer has closed.</summary>
        public static bool Online(Socket socket)
        {
            if (socket == null) return false;
            try
            {
                if (!socket.Connected) return false;
                return !(socket.Poll(1000, SelectMode.SelectRead) && socket.Available == 0);
            }
            catch { return false; }
        }

        private static readonly Dictionary<string, string> _mimes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".css", "text/css" }, { ".js", "application/javascript" },
            { ".json", "application/json" }, { ".txt", "text/plain" }, { ".xml", "text/xml" }, { ".svg", "image/svg+xml" },
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" },
            { ".ico", "image/x-icon" }, { ".woff", "font/woff" }, { ".woff2", "font/woff2" }, { ".pdf", "application/pdf" },
        };

        /// <summary>MIME type of a file name by its extension; null when unknown.</summary>
        public static string Mime(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;
            return _mimes.TryGetValue(Path.GetExtension(fileName), out var mime) ? mime : null;
        }

    }

}
