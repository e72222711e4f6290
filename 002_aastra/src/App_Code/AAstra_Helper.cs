using System;

public class AAstra_Helper
{
	public AAstra_Helper()
	{
	}
    public string getMAC(string useragenString)
    {
        
            string mac = "";
            int splIndex;
            string agentString;
            splIndex = useragenString.ToUpper().IndexOf("AASTRA");
            if (splIndex != -1)
            {
                agentString = useragenString.Substring(splIndex);
                mac = agentString.Substring(agentString.Length - 12);
            }
            return mac;
     }

    public string getPhoneType(string useragenString)
    {

        string type = "";
        int splIndex;
        string agentString;
        splIndex = useragenString.ToUpper().IndexOf("AASTRA");
        if (splIndex != -1)
        {
            agentString = useragenString.Substring(splIndex);
            type = agentString.Substring(6,agentString.Length-20);
        }
        if (type.ToUpper()=="55I")
        {
            type = "57";
        }
        else if (type.ToUpper()=="57I"){
            type = "57";
        
        }
        return type;
    }
}
