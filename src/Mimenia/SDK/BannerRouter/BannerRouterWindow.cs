using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Networking;
using UnityEngine;

namespace Mimenia.SDK.BannerRouter
{
	/// <summary>
	/// A window showing one of the banners BannerRouter has loaded.
	/// </summary>
	public class BannerRouterWindow : WindowBase
	{
		[SerializeField] protected BannerButton bannerButton;

		/// <summary>
		/// The banners ready to show; null when there are none.
		/// </summary>
		public List<LoadedFile> banners;

		/// <summary>
		/// The banner shown.
		/// </summary>
		public LoadedFile myFile;

		protected override void Awake()
		{
			base.Awake();
			BannerRouter.Load();
		}

		/// <summary>
		/// Takes the banners BannerRouter has now; pNext moves on to the next banner, otherwise the
		/// shown one stays while it is still there.
		/// </summary>
		public void UpdateBanners(bool pNext)
		{
			banners = BannerRouter.Banners;
			if (banners == null)
			{
				myFile = null;
				return;
			}

			if (pNext || myFile == null || !banners.Contains(myFile))
				myFile = BannerRouter.Next();

			if (bannerButton != null && myFile != null)
				bannerButton.init(myFile);
		}
	}
}
