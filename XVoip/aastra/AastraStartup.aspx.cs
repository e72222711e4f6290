/*
 * Handles a phone's startup request: it shows a short X-VOIP text screen, records the phone's IP
 * and type, and sets its softkeys' Status to 255. For a known MAC, the phone's row fills $Column$
 * tokens in the type's default.cfg, the softkey rows fill $softkeys_config$, and the result is
 * saved as the MAC's .cfg file beside that template. A phone whose file did not exist before is
 * then told to reset over HTTP. An unknown MAC is only inserted, and its config is built on a
 * later request.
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
using System.IO;
using System.Net;

public partial class AastraStartup : System.Web.UI.Page
{
    private string GetDefaultConfig(string PhoneType)
    {
        // The template path is the application root plus aastra\PhoneType\default.cfg, so
        // PhoneType must match a folder name, and a missing file throws.
        StreamReader strmReader = new StreamReader(Request.PhysicalApplicationPath + "aastra\\" + PhoneType + "\\default.cfg");
        string strRead;
        strRead = strmReader.ReadToEnd();
        strmReader.Close();
        return strRead;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.ContentType = "text/xml";
        Response.Write("<AastraIPPhoneTextScreen Timeout=\"5\"><Title></Title><Text>X-VOIP</Text></AastraIPPhoneTextScreen>");
        SqlConnection myConnection = new SqlConnection(System.Web.Configuration.WebConfigurationManager.ConnectionStrings["XVOIP"].ToString());
        AAstra_Helper helper = new AAstra_Helper();
        string MAC = helper.getMAC(Request.UserAgent.ToString());
        string PhoneType = helper.getPhoneType(Request.UserAgent.ToString());
        string HostAddress = Request.UserHostAddress ?? "";

        myConnection.Open();
        //Update the phone information
        SqlCommand SQLCmd = new SqlCommand("UPDATE AASTRA_Phones SET IP = @IP,PhoneType=@PhoneType WHERE (MAC = @MAC)", myConnection);
        SQLCmd.Parameters.AddWithValue("@IP", HostAddress);
        SQLCmd.Parameters.AddWithValue("@PhoneType", PhoneType);
        SQLCmd.Parameters.AddWithValue("@MAC", MAC);
        // For a MAC with no row yet, this update changes nothing; the row is inserted further
        // down.
        SQLCmd.ExecuteNonQuery();
        SQLCmd.Dispose();

        //update all Softkeys to Reset Led
        SQLCmd = new SqlCommand("UPDATE AASTRA_SoftKeys SET Status = 255 WHERE (MAC = @MAC)", myConnection);
        // 255 matches no case in the softkey status page, so that page emits no LED item for these
        // keys until another status is stored.
        SQLCmd.Parameters.AddWithValue("@MAC", MAC);
        SQLCmd.ExecuteNonQuery();
        SQLCmd.Dispose();

        SqlDataReader myReader;
        SqlCommand selectCmd = new SqlCommand("SELECT * FROM AASTRA_Phones WHERE MAC=@MAC", myConnection);
        selectCmd.Parameters.AddWithValue("@MAC", MAC);
        myReader = selectCmd.ExecuteReader();
        string strConfig = "";
        //check if MAC already exit
        if (myReader.HasRows)
        {
            //Get default configuration file
            while (myReader.Read())
            {
                // The template is reloaded for every row, so if several rows share the MAC, only
                // the last one read shapes the config.
                strConfig = GetDefaultConfig(PhoneType);
                for (int i = 0; i < myReader.FieldCount; i++)
                {
                    strConfig = strConfig.Replace("$" + myReader.GetName(i) + "$", myReader[i].ToString());
                }
            }
            myReader.Dispose();
            
            //Generate Soft Keys Config
            SqlCommand softKeyCmd = new SqlCommand("SELECT * FROM AASTRA_SoftKeys WHERE MAC=@MAC", myConnection);
            softKeyCmd.Parameters.AddWithValue("@MAC", MAC);
            myReader = softKeyCmd.ExecuteReader();
            string strConfigSoftKey="";
            while (myReader.Read())
            {
                string SoftKeyName = myReader["SoftKeyName"].ToString();
                // A row named softkey1 of type xml yields three CRLF-prefixed lines, "softkey1
                // type: xml", "softkey1 label: ..." and "softkey1 value: ...". Other types yield
                // only the type line.
                strConfigSoftKey = strConfigSoftKey + "\r\n" + SoftKeyName + " type: " + myReader["SoftKeyType"];
                if (myReader["SoftKeyType"].ToString() == "xml")
                {
                    strConfigSoftKey = strConfigSoftKey + "\r\n" + SoftKeyName + " label: " + myReader["SoftKeyLabel"];
                    strConfigSoftKey = strConfigSoftKey + "\r\n" + SoftKeyName + " value: " + myReader["SoftKeyValue"];
                }

            }
        
    
            // This check runs before the file is written because writing creates the file; in the
            // other order, the reset below would never run.
            bool blnConfigExists= File.Exists(Request.PhysicalApplicationPath + "aastra\\" + PhoneType + "\\" + MAC + ".cfg");
            strConfig = strConfig.Replace("$softkeys_config$", strConfigSoftKey);
            //Save the Configuration file
            StreamWriter sw = new StreamWriter(Request.PhysicalApplicationPath + "aastra\\" + PhoneType + "\\" + MAC + ".cfg");
            sw.WriteLine(strConfig);
            sw.Close();

            //Reset the IP Phone
            if (!blnConfigExists)
            {
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential("admin", "YOUR_PHONE_ADMIN_PASSWORD");
                    // Posts resetOption=0 to reset.html on the phone, at the address the request
                    // came from.
                    client.UploadString("http://" + Request.UserHostAddress + "/reset.html", "POST", "resetOption=0");
                    client.Dispose();
                }
            }

        }
        else if (MAC.Length == 12)
        {
            //Insert new AASTRA Phone MAC address
            string[] validHexDigits = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };
            bool match = true;
            for (int x = 0; x < MAC.Length; x++)
            {
                // BinarySearch needs a sorted array, which validHexDigits is. Only uppercase 0-9
                // and A-F pass, so a MAC such as 00085d1a2b3c with lowercase letters is not
                // inserted.
                if (Array.BinarySearch(validHexDigits, MAC.Substring(x, 1)) < 0)
                {
                    match = false;
                    break;
                }
            }
            
            if (match)
            {
                // Only the MAC, type and IP are stored; the config file is built on a later
                // startup request that finds this row.
                SQLCmd = new SqlCommand("INSERT INTO AASTRA_Phones (MAC,PhoneType,ip) VALUES (@MAC,@PhoneType,@IP)", myConnection);
                SQLCmd.Parameters.AddWithValue("@MAC", MAC);
                SQLCmd.Parameters.AddWithValue("@PhoneType", PhoneType);
                SQLCmd.Parameters.AddWithValue("@IP", HostAddress);
                SQLCmd.ExecuteNonQuery();
                SQLCmd.Dispose();
            }
        }
        
        // This disposes whichever reader is current: the softkey reader for a known MAC, or the
        // phone lookup reader otherwise.
        myReader.Dispose();
        myConnection.Dispose();

    }
}
