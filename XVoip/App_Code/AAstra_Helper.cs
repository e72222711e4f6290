using System;
using System.IO;
using System.Net;
using System.Data;
using System.Text;
using System.Web;
using System.Configuration;
using System.Security.Cryptography;
using System.Data.SqlClient;

/// <summary>
/// Helpers for phone HTTP commands, the licence check, database creation and firmware download.
/// Every network or file call blocks the calling request until it finishes or throws.
/// </summary>
public class AAstra_Helper
{
    public AAstra_Helper()
    {
    }

    /// <summary>
    /// Posts the XML as a form field named "xml" to the root of the host and returns the whole
    /// response body. The XML is written as is, without form encoding.
    /// </summary>
    public string sendReq(String IP, String xml)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + IP);
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";

        String post_data = "xml=" + xml;
        StreamWriter writer = new StreamWriter(request.GetRequestStream());
        // WriteLine adds a line break after the form data, so the body always ends in a newline.
        writer.WriteLine(post_data);
        // Closing the writer ends the request body, so this must come before GetResponse.
        writer.Close();
        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
        StreamReader reader = new StreamReader(response.GetResponseStream());
        string responseText = reader.ReadToEnd();
        reader.Close();
        return responseText;
    }

    /// <summary>
    /// Expects the MAC in the second space-separated token of the user agent, for example "X
    /// MAC:00-11-22-33-44-55 V:1" gives "001122334455". An agent with no space throws
    /// IndexOutOfRangeException.
    /// </summary>
    public string getMAC(string UA)
    {
        return UA.Split(' ')[1].Replace("MAC:", "").Replace("-", "");

    }

    /// <summary>
    /// Returns the first token of the user agent. Callers use it as a folder name under aastra.
    /// </summary>
    public string getPhoneType(string UA)
    {
        return UA.Split(' ')[0];

    }
    /// <summary>
    /// Derives a 32-byte key (256 / 8) from the passphrase with a fixed salt, then encrypts the
    /// UTF-8 text with Rijndael in CBC mode under a fixed IV and returns Base64. Because salt and
    /// IV are fixed, the same text and passphrase always give the same output, and checkLicense
    /// compares ciphertexts as plain strings for that reason. With the default PKCS7 padding, 12
    /// bytes of input become one 16-byte block, which is 24 Base64 characters.
    /// </summary>
    public static string Encrypt(string stringa, string passPhrase)
    {
        // Salt, hash name, iteration count, IV and key size must match Decrypt exactly, or
        // decryption fails.
        string saltValue = "SALT_PLACEHOLDER";
        string hashAlgorithm = "SHA1";

        int passwordIterations = 2;
        // The IV must be 16 ASCII bytes to match the 128-bit default block size of
        // RijndaelManaged.
        string initVector = "IV_PLACEHOLDER16";
        int keySize = 256;

            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(stringa);

            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase and 
            // salt value. The password will be created using the specified hash 
            // algorithm. Password creation can be done in several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate encryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream();

            // Define cryptographic stream (always use Write mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data from a memory stream into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            string cipherText = Convert.ToBase64String(cipherTextBytes);

            // Return encrypted string.
            return cipherText;
      }
    /// <summary>
    /// Reverses Encrypt. Input that is not Base64 throws FormatException, and a wrong passphrase
    /// usually throws CryptographicException on padding.
    /// </summary>
    public static string Decrypt(string stringacriptata, string passPhrase)
    {
        
        // These values must stay identical to the ones in Encrypt.
        string saltValue = "SALT_PLACEHOLDER";
        string hashAlgorithm = "SHA1";

        int passwordIterations = 2;
        string initVector = "IV_PLACEHOLDER16";
        int keySize = 256;

            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(stringacriptata);

            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            // Define cryptographic stream (always use Read mode for decryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert decrypted data into a string. 
            // Let us assume that the original plaintext string was UTF8-encoded.
            string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

            // Return decrypted string.   
            return plainText;
    }

    /// <summary>
    /// Sends a single "Command: Reset" execute item. Network errors reach the caller.
    /// </summary>
    public static void Reboot(String ip)
    {
        string xml = "<AastraIPPhoneExecute>\r\n";
        xml += "<ExecuteItem URI=\"Command: Reset\"/>\r\n";
        xml += "</AastraIPPhoneExecute>\r\n";
        AAstra_Helper helper = new AAstra_Helper();
        helper.sendReq(ip, xml);
    }

    /// <summary>
    /// Reads register.htm on port 3541 of the VoiSpeedServer setting, using the configured
    /// credentials, and extracts the installation id. If the request fails, the empty string is
    /// returned.
    /// </summary>
    public static string voispeedCode()
    {
        string code = "";
        
        try
        {
            HttpWebRequest request;
            HttpWebResponse response;
            request = (HttpWebRequest)WebRequest.Create("http://" + System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServer"].ToString() + ":3541/register.htm");
            request.Credentials = new NetworkCredential(System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServerUser"].ToString(), System.Configuration.ConfigurationManager.AppSettings["VoiSpeedServerPassword"].ToString());
            response = (HttpWebResponse)request.GetResponse();
            StreamReader sr = new StreamReader(response.GetResponseStream());
            // The page is lowercased so the label search below ignores case, and the code it
            // returns is always lowercase.
            code = sr.ReadToEnd().ToLower();
            sr.Close();
            response.Close();
            try
            {
                // Keeps the text from the label up to the next '<', then drops the label, "id",
                // colons and spaces. For example, "installation id: ab12</td>" becomes "ab12".
                code = code.Substring(code.IndexOf("installation"));
                code = code.Substring(0, code.IndexOf("<")).Trim().Replace("installation", "").Replace("id", "").Replace(":", "").Replace(" ", "");
            }
            catch
            {
                // When "installation" is absent, IndexOf returns -1 and Substring throws, so the
                // Italian label is tried next.
                code = code.Substring(code.IndexOf("installazione"));
                code = code.Substring(0, code.IndexOf("<")).Trim().Replace("installazione", "").Replace("id", "").Replace(":", "").Replace(" ", "");
            }


        }
        catch
        {
        }
        return code;
    }

    /// <summary>
    /// Any failure gives false, including a code that is not valid Base64 or an error from the
    /// service.
    /// </summary>
    public static bool checkCodeOnLine(string code)
    {
        try
        {
            Check.Service service = new Check.Service();
            return (bool)service.Check(AAstra_Helper.Decrypt(code, "PASSPHRASE_PLACEHOLDER"));
        }
        catch
        {
            return false;

        }
    }


    /// <summary>
    /// The licence file holds one line: the encrypted installation code. If the file exists, it
    /// only has to match the code encrypted now. Otherwise an online check runs, and on success it
    /// writes the file so later calls need no network. Any exception gives false.
    /// </summary>
    public static bool checkLicense(HttpServerUtility Server)
    {
        try
        {
            string sntOffLine = Encrypt(voispeedCode(), "PASSPHRASE_PLACEHOLDER");

            if (File.Exists(Server.MapPath("~/aastra/xvoip.lic")))
            {
                StreamReader sr = new StreamReader(Server.MapPath("~/aastra/xvoip.lic"));
                string sntLic = sr.ReadLine();
                sr.Close();
                // ReadLine strips the newline that WriteLine added, so an unchanged code compares
                // equal.
                if (sntLic == sntOffLine)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {

                if (checkCodeOnLine(sntOffLine))
                {
                    StreamWriter sw = new StreamWriter(Server.MapPath("~/aastra/xvoip.lic"), false);
                    // The code is fetched again here. This second value is the one later calls
                    // compare against.
                    sw.WriteLine(Encrypt(voispeedCode(), "PASSPHRASE_PLACEHOLDER"));
                    sw.Close();
                    return true;
                }
                else
                    return false;
            }
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Does nothing when a database named XVOIP already exists. The first two scripts run on the
    /// master connection. The view script runs on the XVOIP connection, which can only open once
    /// createDB.sql has created that database, so the open has to come after it.
    /// </summary>
    public static void createDB(HttpServerUtility Server)
    {
        SqlConnection masterConn = new SqlConnection(ConfigurationManager.ConnectionStrings["XVOIPMASTER"].ConnectionString);
        SqlConnection xvoipConn = new SqlConnection(ConfigurationManager.ConnectionStrings["XVOIP"].ConnectionString);
        SqlCommand existsCmd = new SqlCommand("select  count(*) from  master.dbo.sysdatabases WHERE [name]='XVOIP'", masterConn);
        masterConn.Open();
        if (existsCmd.ExecuteScalar().ToString() == "0")
        {

            
          
            // All three scripts are read before any runs, so a missing file throws before anything
            // is created. Each script goes to SqlCommand in one piece, so it cannot contain GO
            // separators.
            StreamReader sr = new StreamReader(Server.MapPath("~/utility/createDB.sql"));
            SqlCommand createDBCmd = new SqlCommand(sr.ReadToEnd(), masterConn);
            sr.Close();
            sr = new StreamReader(Server.MapPath("~/utility/createTable.sql"));
            SqlCommand createTableCmd = new SqlCommand(sr.ReadToEnd(), masterConn);
            sr.Close();
            sr = new StreamReader(Server.MapPath("~/utility/createView.sql"));
            SqlCommand createViewCmd = new SqlCommand(sr.ReadToEnd(), xvoipConn);
            sr.Close();
            createDBCmd.ExecuteNonQuery();
            createTableCmd.ExecuteNonQuery();
            xvoipConn.Open();
            createViewCmd.ExecuteNonQuery();
            xvoipConn.Close();
        }
        masterConn.Close();
    }

    /// <summary>
    /// Reads the phone's web page to find its model. Later matches override earlier ones, so "57i"
    /// wins over "51i". If no model is found, the path ends in "/XVoip/aastra/Aastra". It then
    /// posts the configuration server, the startup URI and finally a reset.
    /// </summary>
    public static void firstConfiguration(string phoneIp)
    {
        HttpWebRequest request;
        HttpWebResponse response;
        request = (HttpWebRequest)WebRequest.Create("http://" + phoneIp);
        request.Credentials = new NetworkCredential("admin", "22222");
        response = (HttpWebResponse)request.GetResponse();
        StreamReader sr = new StreamReader(response.GetResponseStream());
        string s = sr.ReadToEnd().ToLower();
        sr.Close();
        response.Close();
       string phoneType="";
        if (s.IndexOf("51i") >= 0)
            phoneType = "51i";
        if (s.IndexOf("53i") >= 0)
            phoneType = "53i";
        if (s.IndexOf("55i") >= 0)
            phoneType = "55i";
        if (s.IndexOf("57i") >= 0)
            phoneType = "57i";
   

        

        string post_data = "protocol=HTTP" + "&";
        post_data += "httpserv=" + ConfigurationManager.AppSettings["VoiSpeedServer"].ToString()+ "&";
        post_data += "httppath=/XVoip/aastra/Aastra"+phoneType+"&";
        post_data += "httpport=80&";
        post_data += "autoResyncMode=1&";
        post_data += "autoResyncTime=03:30&";
        post_data += "postList=" + ConfigurationManager.AppSettings["VoiSpeedServer"].ToString(); 
        using (WebClient wc = new WebClient())
        {
            wc.Credentials = new NetworkCredential("admin", "22222");
            wc.UploadString("http://" + phoneIp + "/configurationServer.html", "POST", post_data);
            wc.Dispose();
        }
        using (WebClient wc = new WebClient())
        {
            wc.Credentials = new NetworkCredential("admin", "22222");
            wc.UploadString("http://" + phoneIp + "/actionURI.html", "POST", "startupField=http://" + ConfigurationManager.AppSettings["VoiSpeedServer"].ToString() + "/XVoip/aastra/AastraStartup.aspx");
            wc.Dispose();
        }
        using (WebClient wc = new WebClient())
        {
            wc.Credentials = new NetworkCredential("admin", "22222");
            // The reset comes last so the phone restarts with the settings posted above.
            wc.UploadString("http://" + phoneIp + "/reset.html", "POST", "resetOption=0");
            wc.Dispose();
        }  
    }
    /// <summary>
    /// Posts reset options 2, 1 and 0 in that order. The last post uses the credentials from
    /// firstConfiguration, not those of the first two.
    /// </summary>
    public static void resetToFactory(string phoneIp)
    {
        using (WebClient wc = new WebClient())
        {
            wc.Credentials = new NetworkCredential("admin", "1234567890");
            wc.UploadString("http://" + phoneIp + "/reset.html", "POST", "resetOption=2");
            wc.Dispose();
        }
        using (WebClient wc = new WebClient())
        {
            wc.Credentials = new NetworkCredential("admin", "1234567890");
            wc.UploadString("http://" + phoneIp + "/reset.html", "POST", "resetOption=1");
            wc.Dispose();
        }  

        using (WebClient wc = new WebClient())
        {
            wc.Credentials = new NetworkCredential("admin", "22222");
            wc.UploadString("http://" + phoneIp + "/reset.html", "POST", "resetOption=0");
            wc.Dispose();
        }
    }

    /// <summary>
    /// Downloads all four firmware files when the remote date is later than the date in the local
    /// lastUpdate.txt. The local date is written only if every download succeeded, so a failure
    /// makes the next call try all four again. Files that did download are kept.
    /// </summary>
    public static string updateFirmware(HttpServerUtility Server)
    {
        try
        {


                HttpWebRequest request;
                HttpWebResponse response;
                request = (HttpWebRequest)WebRequest.Create("http://www.downloads.example/download/IPX/lastUpdate.txt");
                response = (HttpWebResponse)request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                string lastDate = sr.ReadLine();
                // Both dates are parsed with the server's current culture, and the local file is
                // written as dd/MM/yyyy, so the culture has to read day and month in that order.
                DateTime updateDate = DateTime.Parse(lastDate);
                sr.Close();
                response.Close();
                // If the local file is missing or unreadable, this stays at DateTime.MinValue and
                // the update always runs.
                DateTime localDateUpdate = new DateTime();
                try
                {
                    sr = new StreamReader(Server.MapPath("~/lastUpdate.txt"));

                    localDateUpdate = DateTime.Parse(sr.ReadLine());
                    sr.Close();
                }
                catch
                {
                }
                if (localDateUpdate < updateDate)
                {
                    WebClient webc = new WebClient();
                    bool downloaded = true;
                    try
                    {
                         webc.DownloadFile("http://www.downloads.example/download/IPX/51i.st", Server.MapPath("~/aastra/Aastra51i/51i.st"));
                    }
                    catch
                    {
                        downloaded = false;
                    }
                    try
                    {
                        webc.DownloadFile("http://www.downloads.example/download/IPX/53i.st", Server.MapPath("~/aastra/Aastra53i/53i.st"));
                    }
                    catch
                    {
                        downloaded = false;
                    }
                    try
                    {
                        webc.DownloadFile("http://www.downloads.example/download/IPX/55i.st", Server.MapPath("~/aastra/Aastra55i/55i.st"));
                    }
                    catch
                    {
                        downloaded = false;
                    }
                    try
                    {
                        webc.DownloadFile("http://www.downloads.example/download/IPX/57i.st", Server.MapPath("~/aastra/Aastra57i/57i.st"));
                    }
                    catch
                    {
                        downloaded = false;
                    }
                    webc.Dispose();
                    if (!downloaded)
                        return "Si è verificato un errore";
                    StreamWriter sw = new StreamWriter(Server.MapPath("~/lastUpdate.txt"), false);
                    sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy"));
                    sw.Close();
                    return "Il nuovo firmware verrà caricato sui telefoni al primo riavvio";
                }
                else
                    return "Non occorre aggiornare i telefoni";
        }
        catch
        {
            return "Si è verificato un errore";
        }


    }
}
