/*
 * Tests for the PBX side. Events posted to ANS.aspx are refused until the licence check, then
 * stored, and each soft key's new extension state is pushed to its phone's LEDs. Another test
 * covers the firmware download on application start, which depends on the date kept in
 * lastUpdate.txt.
 */
using Xunit;

public class PbxTests
{
    /// <summary>
    /// Sets the state that the service on port 3541 reports for an extension; the site reads these
    /// states when it handles an event.
    /// </summary>
    static void SetExtension(string ext, int state) =>
        new HttpClient().GetStringAsync($"http://127.0.0.1:3541/set?ext={ext}&state={state}").Wait();

    [Fact]
    public void Events_AfterTheLicenceCheck_AreStoredAndLightTheSoftKeys()
    {
        var pbx = Site.Configured();
        Site.Sql("DELETE FROM XVOIP.ANS; DELETE FROM XVOIP.AASTRA_Phones; DELETE FROM XVOIP.AASTRA_SoftKeys; " +
            "INSERT INTO XVOIP.AASTRA_Phones VALUES ('00085D1A2B3C', 'Aastra57i', '127.0.0.2'); " +
            "INSERT INTO XVOIP.AASTRA_SoftKeys (MAC, SoftKeyName, SoftKeyType, SoftKeyExt, Status, NewStatus) VALUES " +
            "('00085D1A2B3C', 'softkey1', 'xml', '201', 0, 0), ('00085D1A2B3C', 'softkey2', 'xml', '202', 0, 0), " +
            "('00085D1A2B3C', 'softkey3', 'speeddial', '203', 0, 0)");
        // Traced below: ext 201 with state 3 lights softkey1 on, and ext 202 with state 2 makes
        // softkey2 fastflash. The speeddial key on 203 gets NewStatus 3 but Status -1 and no LED
        // item.
        SetExtension("201", 3);
        SetExtension("202", 2);
        SetExtension("203", 3);
        Site.ClearPhoneLog("127.0.0.2");
        // The restart makes the next event the first of the application, so the licence check runs
        // again.
        Site.Restart();

        // the first event of the application checks the licence, which the licence service refuses
        pbx.Get("aastra/ANS.aspx?event=ring&ext=201&number=333&datetime=20261210143055");
        Assert.Equal("0", Site.Scalar("SELECT COUNT(*) FROM XVOIP.ANS"));
        Assert.False(File.Exists(Path.Combine(Site.Root, "aastra", "xvoip.lic")));

        pbx.Get("aastra/ANS.aspx?event=ring&ext=201&number=333&datetime=20261210143055");
        // The compact yyyyMMddHHmmss datetime parameter is stored as a SQL datetime.
        Assert.Equal("ring 201 333 2026-12-10 14:30:55", Site.Scalar("SELECT CONCAT_WS(' ', event, ext, number, datetime) FROM XVOIP.ANS"));
        Assert.Equal("softkey1 3 3,softkey2 2 2,softkey3 3 -1", Site.Scalar(
            "SELECT GROUP_CONCAT(CONCAT_WS(' ', SoftKeyName, NewStatus, Status) ORDER BY SoftKeyName) FROM XVOIP.AASTRA_SoftKeys"));
        Assert.Equal("POST /\nxml=<AastraIPPhoneExecute>\r\n<ExecuteItem URI=\"Led: softkey1=on\"/>\r\n" +
            "<ExecuteItem URI=\"Led: softkey2=fastflash\"/>\r\n</AastraIPPhoneExecute>\r\n\n\n", Site.PhoneLog("127.0.0.2"));

        // no change of state: nothing is pushed
        pbx.Get("aastra/ANS.aspx?event=hangup&ext=202&number=334&datetime=20261210143100");
        // The hangup is stored, but since no key changed state the phone log still holds one push.
        Assert.Equal("2", Site.Scalar("SELECT COUNT(*) FROM XVOIP.ANS"));
        Assert.Equal(1, Site.Count(Site.PhoneLog("127.0.0.2"), "POST /"));

        SetExtension("201", 0);
        // A request with no event parameters stores no row and pushes nothing, even though
        // extension 201 has changed to 0.
        pbx.Get("aastra/ANS.aspx");
        Assert.Equal("2", Site.Scalar("SELECT COUNT(*) FROM XVOIP.ANS"));
        Assert.Equal(1, Site.Count(Site.PhoneLog("127.0.0.2"), "POST /"));
    }

    [Fact]
    public void Start_DownloadsTheFirmware_OnlyWhenTheServedDateIsNewer_AndRetriesAFailedDownload()
    {
        var firmware = Path.Combine(Site.Root, "aastra", "Aastra57i", "57i.st");
        var localDate = Path.Combine(Site.Root, "lastUpdate.txt");
        // The first request starts the application, which copies every model's firmware and writes
        // today's date in dd/MM/yyyy.
        new Site().Get("aastra/login.aspx");
        foreach (var model in new[] { "51i", "53i", "55i", "57i" })
            Assert.Equal($"Aastra {model} firmware\n", File.ReadAllText(Path.Combine(Site.Root, "aastra", "Aastra" + model, model + ".st")));
        Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), File.ReadAllText(localDate).Trim());

        File.Delete(firmware);
        // With the local date already today, a restart downloads nothing, so the deleted firmware
        // stays missing.
        Site.Restart();
        new Site().Get("aastra/login.aspx");
        Assert.False(File.Exists(firmware));

        // An older local date forces a download, but with 55i.st missing from the served folder
        // the download fails and the date is kept.
        File.WriteAllText(localDate, "01/01/2020");
        var served = Path.Combine(Site.Run, "download", "55i.st");
        File.Move(served, served + ".off");
        Site.Restart();
        new Site().Get("aastra/login.aspx");
        Assert.Equal("01/01/2020", File.ReadAllText(localDate).Trim());

        // Once the file is back, the next start retries, restores the 57i firmware and moves the
        // date to today.
        File.Move(served + ".off", served);
        Site.Restart();
        new Site().Get("aastra/login.aspx");
        Assert.True(File.Exists(firmware));
        Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), File.ReadAllText(localDate).Trim());
    }
}
