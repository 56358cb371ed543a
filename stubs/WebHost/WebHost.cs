// Stand-in for an ASP.NET web server (IIS or xsp) on Linux: serves an ASP.NET application folder on a
// loopback port. Each request read from the socket is handed to ASP.NET (System.Web.Hosting) in the
// application's own domain and the answer is written back.
// Usage: mono WebHost.exe <port> <application folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Pegasus.Stubs.WebHost
{
    /// <summary>
    /// A request as it crosses into the application domain.
    /// </summary>
    [Serializable]
    public class RequestData
    {
        public string Verb;
        public string Path;
        public string Query;
        public string Protocol;
        public string[] HeaderNames;
        public string[] HeaderValues;
        public byte[] Body;
        public string RemoteAddress;
        public int LocalPort;
    }

    /// <summary>
    /// The answer of ASP.NET as it comes back from the application domain.
    /// </summary>
    [Serializable]
    public class ResponseData
    {
        public int Status = 200;
        public string StatusText = "OK";
        public List<string[]> Headers = new List<string[]>();
        public byte[] Body;
    }

    /// <summary>
    /// Lives in the application domain and runs requests through ASP.NET.
    /// </summary>
    public class AspNetHost : MarshalByRefObject
    {
        public ResponseData Process(RequestData request)
        {
            ListenerWorkerRequest worker = new ListenerWorkerRequest(request);
            HttpRuntime.ProcessRequest(worker);
            worker.Done.WaitOne();
            return worker.Response;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// Passes the request line, headers (Host and Cookie among them) and posted body to ASP.NET, and
    /// gathers the status, headers (Set-Cookie among them) and body it sends.
    /// </summary>
    public class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private RequestData m_request;
        private MemoryStream m_body = new MemoryStream();

        public readonly ResponseData Response = new ResponseData();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public ListenerWorkerRequest(RequestData request)
            : base(request.Path.Substring(HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/').Length + 1), request.Query, TextWriter.Null)
        {
            m_request = request;
        }

        public override string GetHttpVerbName() { return m_request.Verb; }
        public override string GetHttpVersion() { return m_request.Protocol; }
        public override string GetUriPath() { return m_request.Path; }
        public override string GetRawUrl() { return m_request.Query.Length > 0 ? m_request.Path + "?" + m_request.Query : m_request.Path; }
        public override string GetRemoteAddress() { return m_request.RemoteAddress; }
        public override int GetLocalPort() { return m_request.LocalPort; }

        public override string GetServerName()
        {
            string host = GetKnownRequestHeader(HeaderHost) ?? "localhost";
            int colon = host.LastIndexOf(':');
            return colon > host.LastIndexOf(']') ? host.Substring(0, colon) : host;
        }

        public override string GetUnknownRequestHeader(string name)
        {
            int i = Array.FindIndex(m_request.HeaderNames, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return i < 0 ? null : m_request.HeaderValues[i];
        }

        public override string GetKnownRequestHeader(int index)
        {
            return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> headers = new List<string[]>();
            for (int i = 0; i < m_request.HeaderNames.Length; i++)
            {
                if (GetKnownRequestHeaderIndex(m_request.HeaderNames[i]) < 0)
                    headers.Add(new string[] { m_request.HeaderNames[i], m_request.HeaderValues[i] });
            }
            return headers.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return m_request.Body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Response.Status = statusCode;
            Response.StatusText = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            Response.Headers.Add(new string[] { name, value });
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            m_body.Write(data, 0, length);
        }

        public override void EndOfRequest()
        {
            Response.Body = m_body.ToArray();
            Done.Set();
        }
    }

    public static class Program
    {
        private static string s_folder;
        private static AspNetHost s_host;

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: WebHost <port> <application folder>");
                return 1;
            }

            // A TcpListener rather than HttpListener: Mono's HttpListener answers "Invalid host" to a
            // Host header its prefix does not name, unless it listens on every interface.
            s_folder = Path.GetFullPath(args[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Serving " + s_folder + " at http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                string[] lines = ReadHead(stream).Split(new string[] { "\r\n" }, StringSplitOptions.None);
                string[] requestLine = lines[0].Split(' ');
                RequestData data = new RequestData();
                data.Verb = requestLine[0];
                int query = requestLine[1].IndexOf('?');
                data.Path = query < 0 ? requestLine[1] : requestLine[1].Substring(0, query);
                // A path ending in a slash always maps to Default.aspx, with no other default
                // document and no directory listing, where IIS picks from its configured default
                // documents.
                data.Path = data.Path.EndsWith("/") ? data.Path + "Default.aspx" : data.Path;
                data.Query = query < 0 ? "" : requestLine[1].Substring(query + 1);
                data.Protocol = requestLine[2];
                data.HeaderNames = new string[lines.Length - 1];
                data.HeaderValues = new string[lines.Length - 1];
                for (int i = 1; i < lines.Length; i++)
                {
                    int colon = lines[i].IndexOf(':');
                    data.HeaderNames[i - 1] = lines[i].Substring(0, colon);
                    data.HeaderValues[i - 1] = lines[i].Substring(colon + 1).Trim();
                }
                string length = Array.Find(lines, l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
                // A body is read only by its Content-Length, so a chunked request body is not
                // read, where IIS and xsp accept both.
                data.Body = new byte[length == null ? 0 : int.Parse(length.Substring(15).Trim())];
                for (int read = 0; read < data.Body.Length; )
                    read += stream.Read(data.Body, read, data.Body.Length - read);
                data.RemoteAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                data.LocalPort = ((IPEndPoint)client.Client.LocalEndPoint).Port;

                ResponseData answer;
                try
                {
                    answer = Host().Process(data);
                }
                catch (AppDomainUnloadedException)
                {
                    // ASP.NET unloads its domain when the site changes: start a new one.
                    s_host = null;
                    answer = Host().Process(data);
                }

                StringBuilder head = new StringBuilder();
                head.AppendFormat("HTTP/1.1 {0} {1}\r\n", answer.Status, answer.StatusText);
                foreach (string[] header in answer.Headers)
                {
                    if (!string.Equals(header[0], "Content-Length", StringComparison.OrdinalIgnoreCase) && !string.Equals(header[0], "Connection", StringComparison.OrdinalIgnoreCase))
                        head.AppendFormat("{0}: {1}\r\n", header[0], header[1]);
                }
                // Every answer is sent whole with its length and then the connection is closed.
                // There is no keep-alive and no chunked output as IIS and xsp can give.
                head.AppendFormat("Content-Length: {0}\r\nConnection: close\r\n\r\n", answer.Body.Length);
                byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
                stream.Write(bytes, 0, bytes.Length);
                stream.Write(answer.Body, 0, answer.Body.Length);
            }
        }

        /// <summary>
        /// Reads the request line and headers, up to the empty line, without reading into the body.
        /// </summary>
        private static string ReadHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                head.Append((char)b);
            }
            return head.ToString(0, head.Length - 4);
        }

        private static AspNetHost Host()
        {
            lock (typeof(Program))
            {
                if (s_host == null)
                {
                    // ASP.NET loads the host type in the application's domain, which looks in bin.
                    string self = typeof(Program).Assembly.Location;
                    string copy = Path.Combine(s_folder, "bin", Path.GetFileName(self));
                    if (File.GetLastWriteTimeUtc(copy) != File.GetLastWriteTimeUtc(self))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(copy));
                        File.Copy(self, copy, true);
                    }
                    s_host = (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", s_folder);
                }
                return s_host;
            }
        }
    }
}
