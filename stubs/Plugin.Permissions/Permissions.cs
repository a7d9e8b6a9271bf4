// Stand-in for the Plugin.Permissions package: every permission asked for is granted.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Calendar
    }

    public enum PermissionStatus
    {
        Unknown,
        Granted
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>();
        Task<PermissionStatus> RequestPermissionAsync<T>();
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
    }
}

namespace Plugin.Permissions
{
    public class CalendarPermission
    {
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new GrantingPermissions();
    }

    class GrantingPermissions : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() => Task.FromResult(PermissionStatus.Granted);
        public Task<PermissionStatus> RequestPermissionAsync<T>() => Task.FromResult(PermissionStatus.Granted);
        /// <summary>
        /// Always false in this stub; on Android the real plugin can return true once the user has
        /// denied the permission.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
    }
}
