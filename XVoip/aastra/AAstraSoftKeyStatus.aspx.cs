/*
 * Answers a phone's request with an AastraIPPhoneExecute XML document that sets the LED of each of
 * its softkeys from the Status stored in AASTRA_SoftKeys. The helper extracts the phone's MAC from
 * the User-Agent header, and that MAC selects the rows.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

/// <summary>
/// This script Returns the status of all Softkeys defined in Database
/// </summary>
public partial class aastra_AAstraSoftKeyStatus : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Response.ContentType = "text/xml";

        try
        {
            SqlConnection myConnection = new SqlConnection(System.Web.Configuration.WebConfigurationManager.ConnectionStrings["XVOIP"].ToString());
            myConnection.Open();
            AAstra_Helper helper = new AAstra_Helper();
            string strMac = helper.getMAC(Request.UserAgent.ToString());
            string strReturn = "<AastraIPPhoneExecute>\r\n";
            SqlDataReader myReader;
            SqlCommand selectCmd = new SqlCommand("SELECT SoftKeyName, Status FROM AASTRA_SoftKeys WHERE MAC = @MAC", myConnection);
            selectCmd.Parameters.AddWithValue("@MAC", strMac);
            myReader = selectCmd.ExecuteReader();
            while (myReader.Read())
            {
                    // Status 0 and 1 both turn the LED off, 2 makes it flash fast and 3 lights it.
                    // Any other value, such as the 255 the startup page writes, adds no
                    // ExecuteItem for that key.
                    switch (myReader["Status"].ToString())
                    {
                        case "0":
                        case "1":
                            strReturn = strReturn + "<ExecuteItem URI=\"Led: " + myReader["SoftKeyName"] + "=off\"/>\r\n";
                            break;
                        case "2":
                            strReturn = strReturn + "<ExecuteItem URI=\"Led: " + myReader["SoftKeyName"] + "=fastflash\"/>\r\n";
                            break;

                        case "3":
                            strReturn = strReturn + "<ExecuteItem URI=\"Led: " + myReader["SoftKeyName"] + "=on\"/>\r\n";
                            break;
                    }
            }

            strReturn = strReturn + "</AastraIPPhoneExecute>\r\n";
            myReader.Dispose();
            myConnection.Dispose();
            // The document is written only after every row has been read. A failure anywhere in
            // the try block leaves the body empty apart from the content type, and the message is
            // passed to Console.Write.
            Response.Write(strReturn);
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
    }
}
