/*
 * Reports connectivity through the platform INetworkState service, which is resolved on the first
 * read and cached in a static field.
 */
using ObnoLin.DependencyInterfaces;
using Xamarin.Forms;

namespace ObnoLin.Utils
{
    public static class NetworkInfo
    {
        static INetworkState net;
        public static bool Connected
        {
            get
            {
                if (net == null)
                {
                    net = DependencyService.Get<INetworkState>();
                }

                return net.IsConnected();
            }
        }
    }
}
