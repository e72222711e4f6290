/*
 * Admin page for database and server settings in web.config. Page_Load lets anyone in while all
 * three VoiSpeedServer settings are empty, and otherwise requires Session["auth"]. On the first
 * load it fills the boxes from app settings. Button1_Click saves the boxes and rebuilds both
 * connection strings. It then regenerates aastra.cfg in matching subfolders with this host's IP
 * and unloads the app domain a second later so the new settings are read. Button3_Click clears the
 * boxes and Button2_Click calls AAstra_Helper.createDB.
 */
using System;
using System.IO;

public partial class aastra_Config : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if ((System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServer"].ToString() == "" & System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServerUser"].ToString() == "" & System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServerPassword"].ToString() == ""))
        {

        }
        else
        {
            try
            {
                // A non-boolean value makes Convert throw, which also redirects to login.
                if (Session["auth"] == null || Convert.ToBoolean(Session["auth"]) == false)
                {
                    Response.Redirect("~/aastra/login.aspx");
                }

            }
            catch (Exception)
            {
                Response.Redirect("~/aastra/login.aspx");
            }
        }

        // Skipped on postback so that values typed before a button click are not overwritten.
        if (!IsPostBack)
            carica();
    }
    private void carica()
    {
        TextBox1.Text = System.Configuration.ConfigurationManager.AppSettings["SqlServer"].ToString();
        TextBox2.Text = System.Configuration.ConfigurationManager.AppSettings["SqlServerUser"].ToString();
        TextBox3.Text = System.Configuration.ConfigurationManager.AppSettings["SqlServerPassword"].ToString();
        TextBox4.Text = System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServer"].ToString();
        TextBox5.Text = System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServerUser"].ToString();
        TextBox6.Text = System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServerPassword"].ToString();
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
        System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
        config.AppSettings.Settings["SqlServer"].Value = TextBox1.Text;
        config.AppSettings.Settings["SqlServerUser"].Value = TextBox2.Text;
        // An empty password box keeps the stored password.
        if (TextBox3.Text != "")
            config.AppSettings.Settings["SqlServerPassword"].Value = TextBox3.Text;
        config.AppSettings.Settings["VoiSpeedServer"].Value = TextBox4.Text;
        config.AppSettings.Settings["VoiSpeedServerUser"].Value = TextBox5.Text;
        if (TextBox6.Text != "")
            config.AppSettings.Settings["VoiSpeedServerPassword"].Value = TextBox6.Text;

        //Connectionstring
        string connString = "Server=" + TextBox1.Text + ";Database=XVOIP;user=" + TextBox2.Text + ";password=" + config.AppSettings.Settings["SqlServerPassword"].Value + ";MultipleActiveResultSets=True;";
        // Both strings use the password now in config, whether newly typed or kept, and both
        // connection entries must already exist.
        string connStringMaster = "Server=" + TextBox1.Text + ";Database=master;user=" + TextBox2.Text + ";password=" + config.AppSettings.Settings["SqlServerPassword"].Value + ";MultipleActiveResultSets=True;";
        config.ConnectionStrings.ConnectionStrings["XVOIP"].ConnectionString = connString;
        config.ConnectionStrings.ConnectionStrings["XVOIPMASTER"].ConnectionString = connStringMaster;

        // Save the configuration file.
        config.Save();

        //aggiornamento indirizzi ENDPOINT XML
        string hostName = System.Net.Dns.GetHostName();
        // Takes whichever address the resolver lists first for this host.
        string IP = System.Net.Dns.GetHostAddresses(hostName)[0].ToString();

        foreach (string dir in Directory.GetDirectories(Server.MapPath("~/aastra")))
        {
            // Matches folders whose path after ~/aastra contains "aastra", e.g. "\aastra_x". Each
            // match needs a default_aastra.cfg or the read throws.
            if (dir.ToLower().Replace(Server.MapPath("~/aastra").ToLower(), "").IndexOf("aastra") >= 0)
            {
                StreamReader sr = new StreamReader(dir + "\\default_aastra.cfg");
                string ret = sr.ReadToEnd();
                sr.Close();
                ret = ret.Replace("$xvoip_ip$", IP);
                StreamWriter SW = new StreamWriter(dir + "\\aastra.cfg", false);
                SW.WriteLine(ret);
                SW.Close();
            }
        }
        //riavvio dell'applicazione a pagina inviata, perché legga le nuove impostazioni (Mono non lo fa da sé)
        System.Threading.ThreadPool.QueueUserWorkItem(delegate { System.Threading.Thread.Sleep(1000); System.Web.HttpRuntime.UnloadAppDomain(); });
    }
    protected void Button3_Click(object sender, EventArgs e)
    {
        TextBox1.Text = "";
        TextBox2.Text = "";
        TextBox3.Text = "";
        TextBox4.Text = "";
        TextBox5.Text = "";
        TextBox6.Text = "";
    }
    protected void Button2_Click(object sender, EventArgs e)
    {
        try
        {
            // Any failure shows only a generic message.
            AAstra_Helper.createDB(Server);
        }
        catch
        {
            Response.Write("Si è verificato un errore");
        }
    }
}
