// Stands in for the update server at Updater.UpdateRoot (PhoenixUpdater/src/Updater.cs).
// GET /lsm/list/ answers one line per file of the served folder, "size<TAB>name"; GET /lsm/<name>
// answers that file, from the offset of a Range header when DownloadManager resumes with AddRange.
// The updater reaches it as its HTTP proxy, so request URIs come in absolute form.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UpdateServer
{
    public class Server
    {
        private const string Division = "/lsm/";
        private readonly string folder;
        private readonly TcpListener listener;

        public Server(string folder, int port)
        {
            this.folder = folder;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: UpdateServer <folder> <port>");
                Environment.Exit(2);
            }
            Server server = new Server(args[0], int.Parse(args[1]));
            Console.WriteLine("Serving {0} on 127.0.0.1:{1}", Path.GetFullPath(args[0]), server.Port);
            server.Run().Wait();
        }

        public async Task Run()
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                string range = null;
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    if (line.StartsWith("Range:", StringComparison.OrdinalIgnoreCase))
                    {
                        range = line.Substring("Range:".Length).Trim();
                    }
                }
                // The base serves a request in origin form; an absolute one replaces it.
                string path = new Uri(new Uri("http://localhost"), request[1]).AbsolutePath;
                if (path == Division + "list/")
                {
                    SendText(stream, "200 OK", List());
                }
                else if (path.StartsWith(Division))
                {
                    SendFile(stream, Uri.UnescapeDataString(path.Substring(Division.Length)), range);
                }
                else
                {
                    SendText(stream, "404 Not Found", "");
                }
            }
        }

        private string List()
        {
            StringBuilder list = new StringBuilder();
            foreach (FileInfo file in new DirectoryInfo(folder).GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal))
            {
                list.Append(file.Length).Append('\t').Append(file.Name).Append('\n');
            }
            return list.ToString();
        }

        private void SendFile(Stream stream, string name, string range)
        {
            string path = Path.Combine(folder, name);
            if (!File.Exists(path))
            {
                SendText(stream, "404 Not Found", "");
                return;
            }
            using (FileStream file = File.OpenRead(path))
            {
                long first = 0;
                long last = file.Length - 1;
                string status = "200 OK";
                string contentRange = "";
                if (range != null)
                {
                    // "bytes=first-", as AddRange(long) writes it.
                    first = long.Parse(range.Substring(range.IndexOf('=') + 1).TrimEnd('-'));
                    if (first > last)
                    {
                        SendHeader(stream, "416 Range Not Satisfiable", 0, "Content-Range: bytes */" + file.Length + "\r\n");
                        return;
                    }
                    status = "206 Partial Content";
                    contentRange = string.Format("Content-Range: bytes {0}-{1}/{2}\r\n", first, last, file.Length);
                }
                SendHeader(stream, status, last - first + 1, contentRange);
                file.Position = first;
                byte[] block = new byte[81920];
                for (long left = last - first + 1; left > 0; )
                {
                    int read = file.Read(block, 0, (int)Math.Min(block.Length, left));
                    stream.Write(block, 0, read);
                    left -= read;
                }
            }
        }

        private static void SendText(Stream stream, string status, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            SendHeader(stream, status, body.Length, "");
            stream.Write(body, 0, body.Length);
        }

        private static void SendHeader(Stream stream, string status, long length, string extra)
        {
            string header = string.Format("HTTP/1.1 {0}\r\nContent-Length: {1}\r\n{2}Connection: close\r\n\r\n", status, length, extra);
            byte[] bytes = Encoding.ASCII.GetBytes(header);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
