// Stand-in for the vendor's cloud, which can't be had here: the false-positive upload, the signature
// database (EDB) info and download, and setup file downloads, all served from the files of one folder,
// on this machine only. Given a proxy user and password it also acts as the authenticating proxy.
//   Cloud.exe PORT FOLDER [PROXYUSER PROXYPASSWORD]
// POST /fp                 the false-positive form: checks "md5" of the query, saves the parts in FOLDER/fp/<md5>/
// GET /edb/<ver>/<records> the EDB info, as JSON, of the plain EDB file FOLDER/edb (one record a line)
// GET /edb?xor=..&Range=.. the plain EDB from the Range start, each byte XOR-ed with the key
// GET /<name>              the file FOLDER/<name>
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Cloud
{
    public class CloudServer : IDisposable
    {
        // The salt the client adds to the plain EDB before its CRC-32.
        private const string CRC_SALT = "CRC_SALT_PLACEHOLDER";

        // Maps each byte to one char and back, so a form body can be split as text and its parts kept as bytes.
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private readonly TcpListener listener;
        private readonly string folder;
        private readonly string proxyAuthorization;

        public CloudServer(int port, string folder, string proxyUser = null, string proxyPassword = null)
        {
            this.folder = folder;
            if (proxyUser != null)
            {
                proxyAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(proxyUser + ":" + proxyPassword));
            }

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public static void Main(string[] args)
        {
            using (var server = new CloudServer(int.Parse(args[0]), args[1], args.ElementAtOrDefault(2), args.ElementAtOrDefault(3)))
            {
                Console.WriteLine("Cloud stand-in listening on http://127.0.0.1:{0}/", server.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    Task.Run(() => Handle(client));
                }
            }
            catch (SocketException)
            {
                // Stopped.
            }
        }

        private void Handle(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var lines = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                var requestLine = lines[0].Split(' ');
                var headers = lines.Skip(1).Where(line => line.Contains(":"))
                    .ToDictionary(line => line.Substring(0, line.IndexOf(':')).Trim(), line => line.Substring(line.IndexOf(':') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
                if (headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                }

                // Only a Content-Length body is read; a chunked request body, which an HTTP/1.1
                // server must accept, is left undecoded here.
                var body = new byte[headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
                for (int read = 0; read < body.Length;)
                {
                    read += stream.Read(body, read, body.Length - read);
                }

                var uri = new Uri(requestLine[1].StartsWith("/") ? "http://" + headers["Host"] + requestLine[1] : requestLine[1]);
                int status;
                byte[] answer;
                var extraHeaders = string.Empty;
                if (proxyAuthorization != null && (!headers.TryGetValue("Proxy-Authorization", out var credentials) || credentials != proxyAuthorization))
                {
                    status = 407;
                    answer = new byte[0];
                    extraHeaders = "Proxy-Authenticate: Basic realm=\"cloud\"\r\n";
                }
                else
                {
                    status = Answer(requestLine[0], uri, headers, body, out answer);
                }

                Console.WriteLine("{0} {1} {2}", requestLine[0], uri, status);
                // Every reply closes the connection, so unlike a usual HTTP/1.1 server it keeps no
                // connection alive for another request.
                Write(stream, string.Format("HTTP/1.1 {0} {1}\r\nContent-Length: {2}\r\nConnection: close\r\n{3}\r\n", status, (HttpStatusCode)status, answer.Length, extraHeaders));
                stream.Write(answer, 0, answer.Length);
            }
        }

        private int Answer(string method, Uri uri, Dictionary<string, string> headers, byte[] body, out byte[] answer)
        {
            answer = new byte[0];
            var query = uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .ToDictionary(pair => Uri.UnescapeDataString(pair.Split('=')[0]), pair => Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1)));
            var segments = uri.AbsolutePath.Trim('/').Split('/');
            var edbPath = Path.Combine(folder, "edb");

            if (method == "POST" && segments[0] == "fp")
            {
                return SaveForm(headers["Content-Type"], body, query.TryGetValue("md5", out var md5) ? md5 : string.Empty);
            }

            if (segments[0] == "edb" && segments.Length == 3)
            {
                var edb = File.ReadAllBytes(edbPath);
                var records = File.ReadAllLines(edbPath).Length;
                var crc = Crc32.Hash(edb.Concat(Encoding.UTF8.GetBytes(CRC_SALT)).ToArray());
                Array.Reverse(crc);
                var json = string.Format("{{\"URL\":\"http://{0}/edb\",\"CRC\":\"{1}\",\"RecordCount\":{2},\"ForceDownload\":{3}}}",
                    uri.Authority, BitConverter.ToString(crc).Replace("-", string.Empty), records, long.Parse(segments[2]) > records ? "true" : "false");
                answer = Encoding.UTF8.GetBytes(json);
                return 200;
            }

            if (segments[0] == "edb" && segments.Length == 1)
            {
                var edb = File.ReadAllBytes(edbPath);
                var range = query["Range"].Split('-');
                var from = int.Parse(range[0]);
                var to = range[1].Length == 0 ? edb.Length - 1 : int.Parse(range[1]);
                var key = Convert.ToByte(query["xor"], 16);
                answer = edb.Skip(from).Take(to - from + 1).Select(b => (byte)(b ^ key)).ToArray();
                return 200;
            }

            var filePath = Path.Combine(folder, Path.GetFileName(uri.AbsolutePath));
            if (!File.Exists(filePath))
            {
                return 404;
            }

            answer = File.ReadAllBytes(filePath);
            return 200;
        }

        /// <summary>
        /// Parses a multipart/form-data body and saves its parts when their MD5 is the one given.
        /// </summary>
        private int SaveForm(string contentType, byte[] body, string md5)
        {
            var boundary = Encoding.ASCII.GetBytes("\r\n--" + contentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"'));
            var text = Latin1.GetString(new byte[] { 13, 10 }.Concat(body).ToArray());
            var parts = text.Split(new[] { Encoding.ASCII.GetString(boundary) }, StringSplitOptions.None).Skip(1)
                .Where(part => !part.StartsWith("--")).ToList();
            var saved = new List<KeyValuePair<string, byte[]>>();
            foreach (var part in parts)
            {
                var headEnd = part.IndexOf("\r\n\r\n");
                var disposition = part.Substring(0, headEnd).Split(new[] { "\r\n" }, StringSplitOptions.None).First(h => h.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase));
                var name = disposition.Split(';').Select(p => p.Trim()).First(p => p.StartsWith("name=")).Substring(5).Trim('"');
                saved.Add(new KeyValuePair<string, byte[]>(name, Latin1.GetBytes(part.Substring(headEnd + 4))));
            }

            using (var hash = MD5.Create())
            {
                var computed = BitConverter.ToString(hash.ComputeHash(saved.SelectMany(p => p.Value).ToArray())).Replace("-", string.Empty);
                if (!computed.Equals(md5, StringComparison.OrdinalIgnoreCase))
                {
                    return 400;
                }
            }

            var reportDir = Directory.CreateDirectory(Path.Combine(folder, "fp", md5)).FullName;
            foreach (var part in saved)
            {
                File.WriteAllBytes(Path.Combine(reportDir, Path.GetFileName(part.Key)), part.Value);
            }

            return 200;
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    break;
                }

                head.Append((char)b);
            }

            return head.ToString();
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
