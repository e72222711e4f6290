// The stand-ins reached over HTTP, each on its own loopback address and port:
// - an Aastra phone's web server (a device): GET / names its model, every POST is recorded in its log file;
// - the VoiSpeed PBX's web server: Basic auth, register.htm with its installation ID, services.cgi?srv=3&info=0
//   with the extension states `ext=state;`, and /set?ext=..&state=.. (no auth) for runs and tests to set a state;
// - the firmware download server, reached as an HTTP proxy: files of a folder under /download/IPX/.
using System.Net;
using System.Net.Sockets;
using System.Text;

record Request(string Method, string Path, Dictionary<string, string> Headers, string Body)
{
    public string Query(string name) =>
        Path.Split('?').Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split('=', 2))
            .Where(p => p[0] == name).Select(p => WebUtility.UrlDecode(p.Length > 1 ? p[1] : "")).FirstOrDefault();
}

static class Http
{
    public static void Listen(IPEndPoint endPoint, Func<Request, (int status, string body, string header)> handler)
    {
        var listener = new TcpListener(endPoint);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => { using (client) Answer(client.GetStream(), handler); }) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    static string ReadLine(Stream s)
    {
        var line = new List<byte>();
        for (int b; (b = s.ReadByte()) != '\n';)
            if (b < 0) throw new EndOfStreamException(); else if (b != '\r') line.Add((byte)b);
        return Encoding.ASCII.GetString(line.ToArray());
    }

    static void Answer(Stream s, Func<Request, (int status, string body, string header)> handler)
    {
        try
        {
            var first = ReadLine(s).Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (string line; (line = ReadLine(s)) != "";) headers[line.Split(':', 2)[0]] = line.Split(':', 2)[1].Trim();
            if (headers.TryGetValue("Expect", out var expect) && expect.ToLower() == "100-continue")
                s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            var body = new byte[headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
            for (int got = 0, r; got < body.Length; got += r)
                if ((r = s.Read(body, got, body.Length - got)) == 0) throw new EndOfStreamException();
            var (status, text, header) = handler(new Request(first[0], first[1], headers, Encoding.UTF8.GetString(body)));
            var content = Encoding.Latin1.GetBytes(text); // byte for byte, for the firmware files
            s.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\n{header}" +
                $"Content-Type: text/html\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n"));
            s.Write(content);
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
    }

    public static void Phone(IPEndPoint endPoint, string model, string log) => Listen(endPoint, request =>
    {
        if (request.Method == "GET") return (200, $"<html><head><title>Aastra {model}</title></head><body>Aastra {model} IP Phone</body></html>", "");
        lock (typeof(Http)) File.AppendAllText(log, $"POST {request.Path}\n{request.Body}\n");
        return (200, "<html><body>OK</body></html>", "");
    });

    public static void VoiSpeed(IPEndPoint endPoint, string user, string password, string installationId)
    {
        var states = new SortedDictionary<string, string>();
        string authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        Listen(endPoint, request =>
        {
            lock (states)
            {
                if (request.Path.StartsWith("/set?")) { states[request.Query("ext")] = request.Query("state"); return (200, "OK", ""); }
                if (!request.Headers.TryGetValue("Authorization", out var given) || given != authorization)
                    return (401, "Unauthorized", "WWW-Authenticate: Basic realm=\"VoiSpeed\"\r\n");
                if (request.Path == "/register.htm")
                    return (200, $"<html><body><p>Installation ID: {installationId}</p></body></html>", "");
                if (request.Path.StartsWith("/services.cgi") && request.Query("srv") == "3")
                    return (200, string.Concat(states.Select(p => p.Key + "=" + p.Value + ";")), "");
                return (404, "Not found", "");
            }
        });
    }

    public static void Download(IPEndPoint endPoint, string folder) => Listen(endPoint, request =>
    {
        // Only the path's file name is looked up in the folder and the host of an absolute proxy
        // URI is dropped, so every host is answered from this folder, where a real proxy fetches
        // from the named server.
        var path = new Uri(new Uri("http://localhost"), request.Path).AbsolutePath;
        var file = Path.Combine(folder, Path.GetFileName(path));
        return path.StartsWith("/download/IPX/") && File.Exists(file) ? (200, Encoding.Latin1.GetString(File.ReadAllBytes(file)), "") : (404, "Not found", "");
    });
}
