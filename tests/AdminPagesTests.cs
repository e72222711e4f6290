/*
 * Tests for the admin pages. They drive the site the way a browser does: the first-install
 * redirect to Config.aspx, what saving the configuration writes, login checks against the saved
 * VoiSpeed user, and clearing the form.
 */
using System.Text.RegularExpressions;
using Xunit;

public class AdminPagesTests
{
    [Fact]
    public void NewInstall_IsSentToConfig_AndSaveWritesWebConfigAndPhoneConfigs()
    {
        // Restoring the install web.config leaves the site unconfigured, so even the login page
        // redirects to Config.aspx.
        Site.Unconfigure();
        var site = new Site();
        Assert.EndsWith("/XVoip/aastra/Config.aspx", site.Get("aastra/login.aspx").location);
        // Deletes each model's aastra.cfg so the asserts below can only pass if saving writes the
        // file again.
        foreach (var model in new[] { "51i", "53i", "55i", "57i" })
            File.Delete(Path.Combine(Site.Root, "aastra", "Aastra" + model, "aastra.cfg"));

        Assert.Equal(200, site.SaveConfig().status);

        var config = File.ReadAllText(Path.Combine(Site.Root, "web.config"));
        Assert.Contains("key=\"SqlServer\" value=\"127.0.0.1\"", config);
        Assert.Contains("key=\"VoiSpeedServerUser\" value=\"admin\"", config);
        Assert.Contains("key=\"VoiSpeedServerPassword\" value=\"voispeed\"", config);
        Assert.Contains("Server=127.0.0.1;Database=XVOIP;user=xvoip;password=xvoip;MultipleActiveResultSets=True;", config);
        Assert.Contains("Server=127.0.0.1;Database=master;user=xvoip;password=xvoip;MultipleActiveResultSets=True;", config);
        foreach (var model in new[] { "51i", "53i", "55i", "57i" })
        {
            var phoneConfig = File.ReadAllText(Path.Combine(Site.Root, "aastra", "Aastra" + model, "aastra.cfg"));
            Assert.DoesNotContain("$xvoip_ip$", phoneConfig);
            // The $xvoip_ip$ placeholder must be replaced by an address that forms the phone's
            // startup action URI.
            Assert.Matches(new Regex(@"action uri startup: http://[0-9a-f.:]+/XVoip/aastra/AastraStartup\.aspx"), phoneConfig);
        }
        // configured now: Config needs a login
        Assert.EndsWith("/XVoip/aastra/login.aspx", new Site().Get("aastra/Config.aspx").location);
    }

    [Fact]
    public void Login_ChecksTheVoiSpeedUser_ThenConfigOpensAndClearEmptiesIt()
    {
        var site = Site.Configured();
        var wrong = site.Login("admin", "other");
        Assert.Equal(200, wrong.status);
        // A refused login answers 200 with the form again instead of redirecting, and the session
        // stays unauthenticated.
        Assert.Contains("TextBox2", wrong.body);
        Assert.EndsWith("/XVoip/aastra/login.aspx", site.Get("aastra/default.aspx").location);

        // ADMIN and VoiSpeed differ in case from the saved admin and voispeed, yet they are
        // accepted.
        Assert.EndsWith("/XVoip/aastra/default.aspx", site.Login("ADMIN", "VoiSpeed").location);
        var landing = site.Get("aastra/default.aspx");
        Assert.Equal(200, landing.status);
        Assert.Contains("href=\"Config.aspx\"", landing.body);
        Assert.Contains("href=\"addPhone.aspx\"", landing.body);

        var config = site.Get("aastra/Config.aspx");
        Assert.Equal(200, config.status);
        Assert.Contains("value=\"127.0.0.1\"", config.body);
        var cleared = site.Post("aastra/Config.aspx", ("Button3", "Pulisci"));
        Assert.Equal(200, cleared.status);
        // After Pulisci, no TextBox input on the page carries a value attribute.
        Assert.DoesNotMatch(new Regex("name=\"TextBox\\d\"[^>]*value="), cleared.body);
    }

    [Fact]
    public void RootPage_RedirectsToTheLandingPage()
    {
        Assert.EndsWith("/XVoip/aastra/default.aspx", new Site().Get("default.aspx").location);
    }
}
