/*
 * Runs first-time setup for the phone given in the text box, then closes the popup window through
 * a script written into the literal. If setup throws, it shows an alert asking to retry later or
 * add the phone manually, then closes.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class aastra_addPhone : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Cleared on every load so a script emitted by an earlier click does not run again on a
        // later postback.
        Literal1.Text = "";
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
        try
        {
            AAstra_Helper.firstConfiguration(TextBox1.Text);
            Literal1.Text = "<script>window.close();</script>";
        }
        catch
        {
            Literal1.Text = "<script>alert('Si è verificato un problema riprovare più tardi o aggiungere il telefono manualmente');window.close()</script>";
        }
    }
}
