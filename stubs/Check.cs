// Stand-in for the online licence web service (Check.Service), which can't be had here.
// Compiled into the site; it refuses every installation code, so no licence is ever granted by it.
namespace Check
{
    public class Service
    {
        public bool Check(string code)
        {
            return false;
        }
    }
}
