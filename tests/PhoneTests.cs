/*
 * Tests for the phone-facing pages. They cover startup registration and config writing keyed by
 * the MAC in the User-Agent, the soft key LED XML, adding a phone by address, and reboot or
 * factory reset from the landing page.
 */
using Xunit;

public class PhoneTests
{
    /// <summary>
    /// The site takes the model and the MAC from this header; the dashed MAC is stored and used as
    /// 00085D1A2B3C.
    /// </summary>
    const string Agent = "Aastra57i MAC:00-08-5D-1A-2B-3C V:2.6.0.2019-SIP";
    static readonly string ConfigFile = Path.Combine(Site.Root, "aastra", "Aastra57i", "00085D1A2B3C.cfg");

    [Fact]
    public void Startup_RegistersANewPhone_ThenWritesItsConfigAndResetsItOnce()
    {
        Site.Configured();
        Site.Sql("DELETE FROM XVOIP.AASTRA_Phones; DELETE FROM XVOIP.AASTRA_SoftKeys");
        File.Delete(ConfigFile);
        Site.ClearPhoneLog("127.0.0.2");
        var phone = new Site("127.0.0.2");

        // The first startup only registers the phone with its type and IP; no config file is
        // written yet.
        Assert.Contains("X-VOIP", phone.Get("aastra/AastraStartup.aspx", Agent).body);
        Assert.Equal("Aastra57i 127.0.0.2", Site.Scalar("SELECT CONCAT(PhoneType, ' ', IP) FROM XVOIP.AASTRA_Phones WHERE MAC = '00085D1A2B3C'"));
        Assert.False(File.Exists(ConfigFile));

        // A stale IP and type, plus two soft keys, let the next startup show what gets refreshed
        // and written.
        Site.Sql("UPDATE XVOIP.AASTRA_Phones SET IP = '127.0.0.9', PhoneType = 'old'; INSERT INTO XVOIP.AASTRA_SoftKeys " +
            "(MAC, SoftKeyName, SoftKeyType, SoftKeyLabel, SoftKeyValue, SoftKeyExt, Status, NewStatus) VALUES " +
            "('00085D1A2B3C', 'softkey1', 'xml', 'Mario', 'http://127.0.0.1/mario', '201', 3, 3)," +
            "('00085D1A2B3C', 'softkey2', 'speeddial', 'Luigi', '202', '202', 0, 0)");
        phone.Get("aastra/AastraStartup.aspx", Agent);
        Assert.Equal("Aastra57i 127.0.0.2", Site.Scalar("SELECT CONCAT(PhoneType, ' ', IP) FROM XVOIP.AASTRA_Phones"));
        // Startup sets both keys' Status to 255, whatever they held before.
        Assert.Equal("255,255", Site.Scalar("SELECT GROUP_CONCAT(Status) FROM XVOIP.AASTRA_SoftKeys"));
        var config = File.ReadAllText(ConfigFile);
        Assert.Contains("configuration of the Aastra57i phone 00085D1A2B3C at 127.0.0.2", config);
        // Each key is written as CRLF-ended type, label and value lines; the speeddial key gets no
        // label line although it has one stored.
        Assert.Contains("softkey1 type: xml\r\nsoftkey1 label: Mario\r\nsoftkey1 value: http://127.0.0.1/mario\r\nsoftkey2 type: speeddial", config);
        Assert.DoesNotContain("softkey2 label", config);
        // Writing the config is followed by one reset request with resetOption=0.
        Assert.Equal(1, Site.Count(Site.PhoneLog("127.0.0.2"), "POST /reset.html\nresetOption=0"));

        // An emptied file is written again on the next startup, yet the reset count stays at one.
        File.WriteAllText(ConfigFile, "");
        phone.Get("aastra/AastraStartup.aspx", Agent);
        Assert.Contains("softkey1 label: Mario", File.ReadAllText(ConfigFile));
        Assert.Equal(1, Site.Count(Site.PhoneLog("127.0.0.2"), "POST /reset.html"));
    }

    [Fact]
    public void Startup_WithAMacThatIsNotHex_RegistersNothing()
    {
        Site.Configured();
        Site.Sql("DELETE FROM XVOIP.AASTRA_Phones");
        // The G makes the MAC not hex, so no row is added.
        new Site("127.0.0.2").Get("aastra/AastraStartup.aspx", "Aastra57i MAC:00-08-5D-1A-2B-3G V:2.6.0.2019-SIP");
        Assert.Equal("0", Site.Scalar("SELECT COUNT(*) FROM XVOIP.AASTRA_Phones"));
    }

    [Fact]
    public void SoftKeyStatus_ShowsTheLedOfEachKnownState()
    {
        Site.Configured();
        // Keys with Status 1, 2, 3 and 255 for this phone's MAC, plus one key that belongs to
        // another MAC.
        Site.Sql("DELETE FROM XVOIP.AASTRA_SoftKeys; INSERT INTO XVOIP.AASTRA_SoftKeys (MAC, SoftKeyName, SoftKeyType, Status) VALUES " +
            "('00085D1A2B3C', 'softkey1', 'xml', 1), ('00085D1A2B3C', 'softkey2', 'xml', 2), " +
            "('00085D1A2B3C', 'softkey3', 'xml', 3), ('00085D1A2B3C', 'softkey4', 'xml', 255), ('00085D999999', 'softkey5', 'xml', 3)");
        var xml = new Site("127.0.0.2").Get("aastra/AAstraSoftKeyStatus.aspx", Agent).body;
        // Status 1 gives off, 2 fastflash and 3 on; the 255 key and the other MAC's key are left
        // out.
        Assert.Equal("<AastraIPPhoneExecute>\r\n<ExecuteItem URI=\"Led: softkey1=off\"/>\r\n<ExecuteItem URI=\"Led: softkey2=fastflash\"/>\r\n" +
            "<ExecuteItem URI=\"Led: softkey3=on\"/>\r\n</AastraIPPhoneExecute>\r\n", xml);
    }

    [Fact]
    public void AddPhone_ConfiguresAReachablePhone_AndAlertsOtherwise()
    {
        var site = Site.Configured();
        Site.ClearPhoneLog("127.0.0.3");
        // For a reachable phone, the page points its configuration server at the Aastra53i folder,
        // sets the startup action URI and resets it, then answers with a script that closes the
        // window.
        Assert.Contains("<script>window.close();</script>", site.Post("aastra/addPhone.aspx", ("TextBox1", "127.0.0.3"), ("Button1", "Aggiungi")).body);
        var log = Site.PhoneLog("127.0.0.3");
        Assert.Contains("POST /configurationServer.html\nprotocol=HTTP&httpserv=127.0.0.1&httppath=/XVoip/aastra/Aastra53i&", log);
        Assert.Contains("POST /actionURI.html\nstartupField=http://127.0.0.1/XVoip/aastra/AastraStartup.aspx", log);
        Assert.Contains("POST /reset.html\nresetOption=0", log);

        // An empty address and an unreachable one both answer with the alert.
        foreach (var ip in new[] { "", "127.0.0.9" })
            Assert.Contains("alert('Si è verificato un problema", site.Post("aastra/addPhone.aspx", ("TextBox1", ip), ("Button1", "Aggiungi")).body);
    }

    [Fact]
    public void LandingPage_RebootsAndResetsAPhoneToFactory()
    {
        var site = Site.Configured();
        site.Login();
        Site.ClearPhoneLog("127.0.0.3");
        // Riavvia pushes one execute XML with Command: Reset.
        site.Post("aastra/default.aspx", ("TextBox1", "127.0.0.3"), ("Button1", "Riavvia"));
        Assert.Equal("POST /\nxml=<AastraIPPhoneExecute>\r\n<ExecuteItem URI=\"Command: Reset\"/>\r\n</AastraIPPhoneExecute>\r\n\n\n", Site.PhoneLog("127.0.0.3"));

        Site.ClearPhoneLog("127.0.0.3");
        site.Post("aastra/default.aspx", ("TextBox1", "127.0.0.3"), ("Button2", "Ripristina"));
        // Ripristina posts three resets, with options 2, 1 and 0 in that order.
        Assert.Equal("POST /reset.html\nresetOption=2\nPOST /reset.html\nresetOption=1\nPOST /reset.html\nresetOption=0\n", Site.PhoneLog("127.0.0.3"));
    }
}
