// Stand-in for Plugin.Permissions (not served here): every permission the app asks for is granted on this machine.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// Only three statuses exist here. The plugin's PermissionStatus also has Disabled and
    /// Restricted, and callers can never get those from this stub.
    /// </summary>
    public enum PermissionStatus { Unknown, Denied, Granted }
    public enum Permission { Unknown, Photos, Storage }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }
}

namespace Plugin.Permissions
{
    public class BasePermission { }
    public class CameraPermission : BasePermission { }
    public class ContactsPermission : BasePermission { }
    public class PhotosPermission : BasePermission { }
    public class StoragePermission : BasePermission { }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new GrantedPermissions();

        class GrantedPermissions : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
            public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
        }
    }
}
