/*
 * Redirects every request to ~/aastra/default.aspx.
 */
using System;

public partial class _Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Redirect("~/aastra/default.aspx");
    }
}
