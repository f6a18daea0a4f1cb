/*
 * Holds one process-wide URI string in a static field that any code can read or replace.
 */
namespace ObnoLin.Services
{
    public class LaunchUriService
    {
        private static string launchUri;

        public static string LaunchUri
        {
            get
            {
                return launchUri;
            }
            set
            {
                launchUri = value;
            }
        }
    }
}
