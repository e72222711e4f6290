// Starts the stand-ins named by the arguments and serves until ended:
//   --tds ADDRESS:PORT MARIADB   --phone ADDRESS:PORT MODEL LOGFILE   --voispeed ADDRESS:PORT USER PASSWORD INSTALLATION_ID
//   --download ADDRESS:PORT FOLDER
using System.Net;

for (int i = 0; i < args.Length; i++)
{
    var endPoint = IPEndPoint.Parse(args[i + 1]);
    switch (args[i])
    {
        case "--tds": Tds.Listen(endPoint, args[i + 2]); i += 2; break;
        case "--phone": Http.Phone(endPoint, args[i + 2], args[i + 3]); i += 3; break;
        case "--voispeed": Http.VoiSpeed(endPoint, args[i + 2], args[i + 3], args[i + 4]); i += 4; break;
        case "--download": Http.Download(endPoint, args[i + 2]); i += 2; break;
        default: throw new ArgumentException(args[i]);
    }
}
Console.WriteLine("stand-ins ready");
Thread.Sleep(Timeout.Infinite);
