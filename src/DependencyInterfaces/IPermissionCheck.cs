/*
 * Declares platform permission handling: a synchronous status query that returns a Permission
 * value, and an asynchronous request that returns a bool. Camera is the only permission type.
 */
namespace ObnoLin.DependencyInterfaces
{
    public enum Permission
    {
        Accepted,
        Denied,
        Other
    }

    public enum PermissionType
    {
        Camera,
    }

    public interface IPermissionCheck
    {
        Permission HasPermission(PermissionType type);
        System.Threading.Tasks.Task<bool> RequestPermission(PermissionType type);
    }
}
