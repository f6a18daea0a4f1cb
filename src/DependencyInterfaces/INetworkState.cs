/*
 * Declares a platform check that reports whether the device is connected.
 */
namespace ObnoLin.DependencyInterfaces
{
    public interface INetworkState
    {
        bool IsConnected();
    }
}
