// Stands in for Unity Channel (UnityEngine.Store, the Xiaomi store login): there is no such store
// here, so initializing and logging in fail through the listener.
namespace UnityEngine.Store
{
	public class AppInfo
	{
		public string appId;
		public string appKey;
		public string clientId;
		public string clientKey;
		public bool debug;
	}

	public class UserInfo
	{
		public string userId;
	}

	public interface ILoginListener
	{
		void OnInitialized();
		void OnInitializeFailed(string message);
		void OnLogin(UserInfo userInfo);
		void OnLoginFailed(string message);
	}

	public static class StoreService
	{
		public static void Initialize(AppInfo appInfo, ILoginListener listener)
		{
			listener.OnInitializeFailed("Unity Channel is not available here");
		}

		public static void Login(ILoginListener listener)
		{
			listener.OnLoginFailed("Unity Channel is not available here");
		}
	}
}
