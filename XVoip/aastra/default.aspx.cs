/*
 * Code-behind for the Aastra landing page: it sends a visitor without an authenticated session to
 * login, and its two buttons reboot or factory-reset the phone at the typed address.
 */
using System;

public partial class aastra_default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session value or one that converts to false both redirect.
        if (Session["auth"] == null || Convert.ToBoolean(Session["auth"]) == false)
        {
            Response.Redirect("~/aastra/login.aspx");
        }
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
        AAstra_Helper.Reboot(TextBox1.Text);
    }
    protected void Button2_Click(object sender, EventArgs e)
    {
        AAstra_Helper.resetToFactory(TextBox1.Text);
    }
}
