/*
 * Records event requests and pushes soft-key LED updates to phones. Page_Load keeps a rolling
 * counter in Application state, resets soft-key status at every hundredth count and checks the
 * license at the start of each cycle. It then turns the query string into an INSERT on the ANS
 * table and runs it. If the query string had any parameters, UpdateSoftKeys fetches key=value
 * pairs from the configured server, stores them as NewStatus, and hands the connection to
 * UpdateSoftKeysPhone. UpdateSoftKeysPhone sends each IP one XML execute message and copies
 * NewStatus into Status. Exceptions are written to the console rather than returned.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Net;
using System.IO;

public partial class AastraEventPage : System.Web.UI.Page
{
    /// <summary>
    /// Builds one AastraIPPhoneExecute document per distinct IP from that IP's soft-key rows and
    /// sends it with AAstra_Helper.sendReq.
    /// </summary>
    private void UpdateSoftKeysPhone(SqlConnection DBConn)
    {
        try
        {
            SqlDataReader selectEndpointsIP = new SqlCommand("SELECT DISTINCT IP FROM AASTRA_SoftKeys_xml_Status", DBConn).ExecuteReader();
            while (selectEndpointsIP.Read())
            {
                string message = "<AastraIPPhoneExecute>\r\n";
                // The outer IP reader stays open while these commands run on the same connection,
                // which relies on the MultipleActiveResultSets=True that Config's Button1_Click
                // writes into the connection string.
                SqlCommand selectSoftKeysCommand = new SqlCommand("SELECT SoftKeyName, NewStatus FROM AASTRA_SoftKeys_xml_Status WHERE IP = @IP", DBConn);
                selectSoftKeysCommand.Parameters.AddWithValue("@IP", selectEndpointsIP["IP"].ToString().Trim());
                SqlDataReader selectSoftKeys = selectSoftKeysCommand.ExecuteReader();
                while (selectSoftKeys.Read())
                {
                    // Inside the switch, continue moves on to the next row. "0" and "1" both give
                    // off, "2" gives fastflash and "3" gives on; "-1" and any other value add
                    // nothing. For example, NewStatus "3" on key k1 adds <ExecuteItem URI="Led:
                    // k1=on"/>.
                    switch (selectSoftKeys["NewStatus"].ToString())
                    {
                        case "-1":
                            continue;
                        case "0":
                            message = message + "<ExecuteItem URI=\"Led: " + selectSoftKeys["SoftKeyName"] + "=off\"/>\r\n";
                            continue;
                        case "1":
                            message = message + "<ExecuteItem URI=\"Led: " + selectSoftKeys["SoftKeyName"] + "=off\"/>\r\n";
                            continue;
                        case "2":
                            message = message + "<ExecuteItem URI=\"Led: " + selectSoftKeys["SoftKeyName"] + "=fastflash\"/>\r\n";
                            continue;
                        case "3":
                            message = message + "<ExecuteItem URI=\"Led: " + selectSoftKeys["SoftKeyName"] + "=on\"/>\r\n";
                            continue;
                        default:
                            continue;
                    }
                }
                message = message + "</AastraIPPhoneExecute>\r\n";
                selectSoftKeys.Dispose();
                // Status is copied from NewStatus before the send, so if sendReq throws, this IP
                // is already marked updated and the catch below skips all remaining IPs.
                SqlCommand updateStatus = new SqlCommand("UPDATE AASTRA_SoftKeys_xml_Status SET [Status]=NewStatus WHERE IP = @IP", DBConn);
                updateStatus.Parameters.AddWithValue("@IP", selectEndpointsIP["IP"].ToString().Trim());
                updateStatus.ExecuteNonQuery();
                AAstra_Helper helper = new AAstra_Helper();
                helper.sendReq(selectEndpointsIP["IP"].ToString().Trim(), message);
            }
            selectEndpointsIP.Dispose();
        }
        catch (Exception e)
        {
            Console.Write(e.Message);
        }
    }
    private void UpdateSoftKeysDB(string SoftKeyExt, string status, SqlConnection DBConn)
    {
        // An empty key, such as one from an empty segment, writes nothing.
        if (SoftKeyExt != "")
        {
            SqlCommand updateStatus = new SqlCommand("UPDATE AASTRA_SoftKeys SET NewStatus=@status WHERE SoftKeyExt=@SoftKeyExt", DBConn);
            updateStatus.Parameters.AddWithValue("@status", status);
            updateStatus.Parameters.AddWithValue("@SoftKeyExt", SoftKeyExt);
            updateStatus.ExecuteNonQuery();
            updateStatus.Dispose();
        }
    }
    private void UpdateSoftKeys()
    {
        try
        {
            WebRequest wrq = WebRequest.Create("http://" + System.Web.Configuration.WebConfigurationManager.AppSettings["VoiSpeedServer"].ToString() + ":3541/services.cgi?srv=3&info=0");
            wrq.Credentials = new NetworkCredential(System.Web.Configuration.WebConfigurationManager.AppSettings["VoiSpeedServerUser"].ToString(), System.Web.Configuration.WebConfigurationManager.AppSettings["VoiSpeedServerPassword"].ToString());
            wrq.PreAuthenticate = true;
            WebResponse wrp = wrq.GetResponse();
            StreamReader rd = new StreamReader(wrp.GetResponseStream());
            string body = rd.ReadToEnd();
            rd.Close();
            // Drops the last character before splitting, so "A=1;B=2;" yields "A=1" and "B=2". An
            // empty body makes Remove throw, which ends the update.
            body = body.Remove(body.Length - 1, 1);
            string[] BodyParam = body.Split(';');
            SqlConnection DBConn = new SqlConnection(System.Web.Configuration.WebConfigurationManager.ConnectionStrings["XVOIP"].ToString());
            DBConn.Open();
            foreach (string param in BodyParam)
            {
                // A segment without '=' throws at index 1, stopping the remaining pairs and the
                // phone update.
                UpdateSoftKeysDB(param.Split('=')[0], param.Split('=')[1], DBConn);
            }
            UpdateSoftKeysPhone(DBConn);
            DBConn.Close();
        }
        catch (Exception e)
        {
            Console.Write(e.Message);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        SqlConnection DBConn = new SqlConnection(System.Web.Configuration.WebConfigurationManager.ConnectionStrings["XVOIP"].ToString());
        bool checkLicense = false;
        int EventCount = 0;
        try {
            // On the first request the Application entry is null, so this throws and the count
            // stays 0.
            EventCount = Int32.Parse(Application["EventCount"].ToString());
        }catch(Exception ex)
        {
            Console.Write(ex.Message);
        }
        try {
            // Runs when the count from the previous request is 0 or a multiple of 100, including
            // 500 just before wrap-around.
            if ((EventCount % 100) == 0)
            {
                SqlCommand SQLreset = new SqlCommand("update AASTRA_SoftKeys set status=-1", DBConn);
                DBConn.Open();
                SQLreset.ExecuteNonQuery();
                DBConn.Close();
            }
        }
        catch(Exception error)
        {
            Console.Write(error.Message);
        }

        // The counter cycles from 1 to 500; a stored 500 becomes 1.
        if (EventCount >= 500)
        {
            EventCount = 1;
        }
        else
        {
            EventCount++;
        }

        Application["EventCount"] = EventCount;
        // The license is checked only at count 1. If that check fails, this event is not stored,
        // but later counts skip the check.
        if (EventCount == 1)
        {
            try
            {
                if (AAstra_Helper.checkLicense(Server))
                    checkLicense = true;
            }
            catch
            {
            }
        }
        else
        {
            checkLicense = true;
        }
        if (checkLicense)
        {
            string creaQuery = parseANS(Request.QueryString);
            // An empty query string stores nothing and skips the soft-key update.
            if (creaQuery != "")
            {
                //SALVATAGGIO EVENTO IN TABELLA
                try
                {
                    SqlCommand DBComm = new SqlCommand(creaQuery, DBConn);
                    DBComm.Connection.Open();
                    DBComm.ExecuteNonQuery();
                    DBComm.Dispose();
                    DBConn.Dispose();
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }

                //GESTIONE SOFT KEY XML
                UpdateSoftKeys();
            }
        }
    }
    protected string parseANS(NameValueCollection QueryString)
    {
        if (QueryString.Count == 0)
        {
            return "";
        }
        string strQueryInsert = "INSERT INTO ANS ";
        string strFieldName = "";
        string strFieldValue = "";

        foreach (string key in QueryString.AllKeys)
        {
            // Column names are bracket-quoted with ']' doubled; a null key becomes [].
            strFieldName += "[" + (key ?? "").Replace("]", "]]") + "],";
            if (key == "datetime")
            {
                // Needs at least 14 characters, or Substring throws out of Page_Load.
                // "12345678901234" becomes '1234-56-78 90:12.34'.
                strFieldValue += "'" + (QueryString[key].Substring(0, 4) + "-" + QueryString[key].Substring(4, 2) + "-" + QueryString[key].Substring(6, 2) + " " + QueryString[key].Substring(8, 2) + ":" + QueryString[key].Substring(10, 2) + "." + QueryString[key].Substring(12, 2)).Replace("'", "''") + "',";
            }
            else
            {
                strFieldValue += "'" + QueryString[key].ToString().Replace("'", "''") + "',";
            }
        }
        strFieldName = strFieldName.Remove(strFieldName.Length - 1, 1);
        strFieldValue = strFieldValue.Remove(strFieldValue.Length - 1, 1);
        strQueryInsert = strQueryInsert + "(" + strFieldName + ") VALUES (" + strFieldValue + ")";
        return strQueryInsert;
    }
}
