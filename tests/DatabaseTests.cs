/*
 * Tests for Crea DB on the config page. It must create the XVOIP tables and the view, must not
 * touch an existing database, and must report an error when the saved SQL password is wrong.
 */
using Xunit;

public class DatabaseTests
{
    [Fact]
    public void CreateDb_MakesTheTablesAndView_OnceOnly()
    {
        var site = Site.Configured();
        // Dropping the schema makes Crea DB start from nothing; the login is needed because
        // Configured returns a visitor who is not signed in.
        Site.Sql("DROP DATABASE IF EXISTS XVOIP");
        site.Login();

        Assert.DoesNotContain("errore", site.Post("aastra/Config.aspx", ("Button2", "Crea DB")).body);
        Assert.Equal("AASTRA_Phones AASTRA_SoftKeys AASTRA_SoftKeys_xml_Status:VIEW ANS", Site.Scalar(
            "SELECT GROUP_CONCAT(CONCAT(TABLE_NAME, IF(TABLE_TYPE = 'VIEW', ':VIEW', '')) ORDER BY TABLE_NAME SEPARATOR ' ') " +
            "FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'XVOIP'"));

        // A second Crea DB must leave this row in place, so the count stays at 1.
        Site.Sql("INSERT INTO XVOIP.AASTRA_Phones (MAC, PhoneType, IP) VALUES ('00085D000001', 'Aastra57i', '127.0.0.9')");
        Assert.DoesNotContain("errore", site.Post("aastra/Config.aspx", ("Button2", "Crea DB")).body);
        Assert.Equal("1", Site.Scalar("SELECT COUNT(*) FROM XVOIP.AASTRA_Phones"));
    }

    [Fact]
    public void CreateDb_WithAWrongSqlPassword_SaysAnErrorOccurred()
    {
        var site = Site.Configured();
        site.Login();
        // Saving restarts the application, so each later step logs in again; the finally block
        // saves the right password back so later tests find a working site.
        site.SaveConfig("wrong");
        try
        {
            site.Login();
            Assert.Contains("Si è verificato un errore", site.Post("aastra/Config.aspx", ("Button2", "Crea DB")).body);
        }
        finally
        {
            site.Login();
            site.SaveConfig();
        }
    }
}
