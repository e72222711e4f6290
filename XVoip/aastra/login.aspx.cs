/*
 * On load, sends the visitor to the configuration page when the server, user and password settings
 * are all empty. On submit, it compares the entered user name and password with those settings,
 * ignoring case. On a match it sets the session flag and redirects to the default page.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class Login : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if ( 
            (System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServer"].ToString() == "") & 
            (System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServerUser"].ToString() == "") &
            (System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServerPassword"].ToString() == "")
            )
        {
            Response.Redirect("~/aastra/Config.aspx");
        }
        
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
        // On a mismatch nothing is set and no redirect happens, so the login form simply renders
        // again.
        if(
            TextBox1.Text.ToLower()  == System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServerUser"].ToString().ToLower() 
                && 
            TextBox2.Text.ToLower() == System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServerPassword"].ToString().ToLower() 
        )
        {
            Session["auth"] = true;
            Response.Redirect("default.aspx");
        }
    }
}
