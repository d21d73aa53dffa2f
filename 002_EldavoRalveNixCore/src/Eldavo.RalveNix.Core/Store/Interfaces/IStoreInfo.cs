using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Store.Interfaces
{
	/// <summary>
	/// Provides functionality for platform specific store information and interactions.
	/// </summary>
	public interface IStoreInfo
    {
		/// <summary>
		/// Gets the installed version number of this app.
		/// </summary>
		string InstalledVersionNumber { get; }

		/// <summary>
		/// Compares the version numbers to determine if this app is using the latest version.
		/// </summary>
		/// <returns><c>true</c> if this device is using the latest version; otherwise, <c>false</c>.</returns>
		Task<bool> IsUsingLatestVersion();

		/// <summary>
		/// Gets information about this app on the store
		/// </summary>
		Task<AppStoreInfo> GetAppInfo();

		/// <summary>
		/// Gets information about the app with the specified name
		/// </summary>
		Task<AppStoreInfo> GetAppInfo(string appName);

		/// <summary>
		/// Gets the version number of this app on the store
		/// </summary>
		Task<string> GetLatestVersionNumber();

		/// <summary>
		/// Gets the version number of the app with the specified name on the store
		/// </summary>
		Task<string> GetLatestVersionNumber(string appName);
		
		/// <summary>
		/// Gets the PackageName of this app
		/// </summary>
		string GetPackageName();

		/// <summary>
		/// Attempts to open the latest version of the app in the user's app store.
		/// </summary>
		Task OpenAppInStore();
		
		/// <summary>
		/// Attempts to open the latest version of the app in the user's app store.
		/// </summary>
		Task OpenAppInStore(string appName);
	}
}
