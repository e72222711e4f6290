using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using MySqlConnector;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// The running site as the admin's browser, a phone and the PBX reach it, and the files and database behind it.
class Site
{
    public const string Base = "http://127.0.0.1/XVoip/";
    /// <summary>
    /// Every test shares this folder, the database and the phone logs, which is why the assembly
    /// disables parallel tests.
    /// </summary>
    public static readonly string Run = Path.Combine(FindTop(), "run");
    public static readonly string Root = Path.Combine(Run, "XVoip");
    readonly HttpClient http;

    public Site(string from = null)
    {
        // Redirects are not followed, so tests can read Location. Each Site keeps its own cookies,
        // and so its own session.
        var handler = new SocketsHttpHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() };
        if (from != null)
            handler.ConnectCallback = async (context, token) =>
            {
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                // Port 0 lets the system pick any free local port. Only the source address
                // matters.
                socket.Bind(new IPEndPoint(IPAddress.Parse(from), 0));
                await socket.ConnectAsync(context.DnsEndPoint, token);
                return new NetworkStream(socket, true);
            };
        http = new HttpClient(handler);
    }

    static string FindTop()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "xvoip.sh"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    public (int status, string location, string body) Get(string path, string userAgent = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, Base + path);
        if (userAgent != null) request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
        return Send(request);
    }

    (int, string, string) Send(HttpRequestMessage request)
    {
        var response = http.Send(request);
        return ((int)response.StatusCode, response.Headers.Location?.ToString(), response.Content.ReadAsStringAsync().Result);
    }

    // Opens a page, then posts it back with its view state and the given fields, as a browser's submit does.
    public (int status, string location, string body) Post(string path, params (string name, string value)[] fields)
    {
        var page = Get(path);
        // A redirect, for example to login, is returned without posting anything.
        if (page.status != 200) return page;
        // Picks the hidden __ fields, such as the view state, from inputs written as name, id,
        // value in that order. The values are HTML-decoded because the page encodes them. A name
        // found twice makes ToDictionary throw.
        var form = Regex.Matches(page.body, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        // Only the named button is sent, so the server runs that button's Click alone.
        foreach (var (name, value) in fields) form[name] = value;
        return Send(new HttpRequestMessage(HttpMethod.Post, Base + path) { Content = new FormUrlEncodedContent(form) });
    }

    /// <summary>
    /// The defaults match the VoiSpeed user and password that SaveConfig writes.
    /// </summary>
    public (int status, string location, string body) Login(string user = "admin", string password = "voispeed") =>
        Post("aastra/login.aspx", ("TextBox1", user), ("TextBox2", password), ("Button1", "Accedi"));

    // Save restarts the application.
    public (int status, string location, string body) SaveConfig(string sqlPassword = "xvoip")
    {
        // These are the values the new-install test reads back from web.config. Only the SQL
        // password varies.
        var saved = Post("aastra/Config.aspx", ("TextBox1", "127.0.0.1"), ("TextBox2", "xvoip"), ("TextBox3", sqlPassword),
            ("TextBox4", "127.0.0.1"), ("TextBox5", "admin"), ("TextBox6", "voispeed"), ("Button1", "Salva"));
        AwaitRestart();
        return saved;
    }

    // Puts back the new install's web.config; the site restarts unconfigured.
    public static void Unconfigure()
    {
        File.Copy(Path.Combine(FindTop(), "XVoip", "web.config"), Path.Combine(Root, "web.config"), true);
        AwaitRestart();
    }

    // Restarts the application, as a change of web.config does.
    public static void Restart()
    {
        // A new write time on web.config makes ASP.NET unload and restart the application.
        File.SetLastWriteTime(Path.Combine(Root, "web.config"), DateTime.Now);
        AwaitRestart();
    }

    // A request that comes while the application unloads can get no answer: wait, then ask until one comes.
    static void AwaitRestart()
    {
        // Each try waits 1.5 s first and can take up to 15 s. Any answer, whatever its status,
        // ends the wait. Only the fifth failure (i = 4) escapes, so the worst case is about 5 ×
        // 16.5 s.
        using var probe = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        for (int i = 0; ; i++)
        {
            Thread.Sleep(1500);
            try { probe.GetAsync(Base + "aastra/login.aspx").Wait(); return; }
            catch (AggregateException) when (i < 4) { }
        }
    }

    // A site configured for the stand-ins, with its database: through the config page, as the admin does;
    // the visitor returned is not signed in.
    public static Site Configured()
    {
        var admin = new Site();
        // "password=xvoip;" marks a web.config saved with the working SQL password.
        if (!File.ReadAllText(Path.Combine(Root, "web.config")).Contains("password=xvoip;"))
        {
            Unconfigure();
            admin.SaveConfig();
        }
        // The database is created only when the XVOIP schema is missing, so existing rows stay.
        if (Scalar("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = 'XVOIP'") == "0")
        {
            admin.Login();
            admin.Post("aastra/Config.aspx", ("Button2", "Crea DB"));
        }
        // A new Site has no cookies, so the visitor returned is not signed in even after the steps
        // above.
        return new Site();
    }

    /// <summary>
    /// A query with no rows or a NULL result gives "".
    /// </summary>
    public static string Scalar(string sql) => Convert.ToString(Sql(sql));

    public static object Sql(string sql)
    {
        // No default database is set, so every query names XVOIP itself. Several statements may
        // run in one call, and only the first result's first value comes back.
        using var db = new MySqlConnection("Server=127.0.0.1;Port=3307;User ID=xvoip;Password=xvoip");
        db.Open();
        return new MySqlCommand(sql, db).ExecuteScalar();
    }

    public static string PhoneLog(string ip)
    {
        var log = Path.Combine(Run, "phones", ip + ".log");
        // A phone that was never contacted has no log; it reads as empty.
        return File.Exists(log) ? File.ReadAllText(log) : "";
    }

    public static void ClearPhoneLog(string ip) => File.WriteAllText(Path.Combine(Run, "phones", ip + ".log"), "");

    /// <summary>
    /// The part is escaped, so it counts literally, without overlaps.
    /// </summary>
    public static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;
}
