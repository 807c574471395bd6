using System.Collections.Generic;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.BannerRouter
{
	/// <summary>
	/// Events reported to the banner server.
	/// </summary>
	public enum RouterEvent
	{
		cityLevel,
		SHOWB,
	}

	/// <summary>
	/// Cross-promotion banners: downloads the banner list ("list.txt", a JSON array of files) and
	/// its pictures through FileLoader from BannerRouterConfig's server, hands them out one after
	/// another, reports events to the server and opens a banner's link when it is clicked.
	/// </summary>
	public static class BannerRouter
	{
		const string listName = "list";

		static MonoBehaviour owner;
		static FileLoader loader;
		static LoadedFile list;
		static bool listLoading;
		static int current = -1;

		/// <summary>
		/// Time the banner list was last loaded; negative until it is, or after ResetTimer.
		/// </summary>
		static float listTime = -1;

		static string folderURL
		{
			get { return BannerRouterConfig.serverURL + BannerRouterConfig.folderName + "/"; }
		}

		static MonoBehaviour Owner
		{
			get
			{
				if (owner == null)
				{
					GameObject go = new GameObject();
					owner = go.AddComponent<MonoBase>();
					owner.name = "BannerRouter";
				}
				return owner;
			}
		}

		/// <summary>
		/// Starts loading the banner list, unless it is loaded or loading already; once it is
		/// in, the pictures missing on disk are downloaded.
		/// </summary>
		public static void Load()
		{
			if (listLoading || listTime >= 0)
				return;

			listLoading = true;
			FileLoader newLoader = new FileLoader(BannerRouterConfig.folderName, Owner, folderURL);
			list = LoadedFile.Create(listName, newLoader.basePath, FileType.NONE);
			list.check = listName;
			newLoader.DownloadFile(list, (bool pLoaded) =>
			{
				listLoading = false;
				if (!pLoaded)
					return;

				listTime = Time.realtimeSinceStartup;
				newLoader.Deserialize(list.asString);
				loader = newLoader;
				current = -1;
				loader.UpdateFiles();
			});
		}

		/// <summary>
		/// The banners whose pictures are on disk, or null when there are none.
		/// </summary>
		public static List<LoadedFile> Banners
		{
			get
			{
				Load();
				if (loader == null)
					return null;

				List<LoadedFile> result = new List<LoadedFile>();
				foreach (LoadedFile file in loader.files)
				{
					if (file.type == FileType.PICTURE && file.loaded)
						result.Add(file);
				}
				return result.Count > 0 ? result : null;
			}
		}

		/// <summary>
		/// The banner after the one given last, starting again from the first; null when there are
		/// none.
		/// </summary>
		public static LoadedFile Next()
		{
			List<LoadedFile> banners = Banners;
			if (banners == null)
				return null;

			current = (current + 1) % banners.Count;
			return banners[current];
		}

		/// <summary>
		/// The banner list is loaded again the next time banners are asked for.
		/// </summary>
		public static void ResetTimer()
		{
			listTime = -1;
		}

		public static void SetEvent(RouterEvent pEvent, string pValue)
		{
			WWWForm form = makeForm();
			form.AddField("event", pEvent.ToString());
			form.AddField("value", pValue ?? string.Empty);
			new WWW(BannerRouterConfig.serverURL + "event.php", form);
		}

		public static WWW SendRemoteConfigSettings(string pGroup, string pJson)
		{
			WWWForm form = makeForm();
			form.AddField("group", pGroup);
			form.AddField("data", pJson);
			return new WWW(BannerRouterConfig.serverURL + "config.php", form);
		}

		public static void click(LoadedFile pFile)
		{
			if (pFile != null && !string.IsNullOrEmpty(pFile.link))
				NativeTools.OpenURL(pFile.link);
		}

		static WWWForm makeForm()
		{
			WWWForm form = new WWWForm();
			form.AddField("fid", Config.CurrentBundle.identifier);
			form.AddField("UUID", NativeTools.IMEI);
			form.AddField("folder", BannerRouterConfig.folderName);
			return form;
		}
	}
}
