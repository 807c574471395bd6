/*
 * Quit or promotion window backed by banner routing. Show saves the player, sets up the quit
 * button and title, and refreshes banners. With no banner data it either quits at once or shows
 * nothing; otherwise it opens the window. OnShow repeats that check because banners are refreshed
 * again. The static opened flag is true while the window is shown.
 */
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using UnityEngine;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine.UI;

public class QuitWindow : BannerRouterWindow
{
	[SerializeField] private Button closeButton;
	[SerializeField] private Button MoreAppsButton;
	[SerializeField] private Button QuitButton;
	
	public static bool opened = false;
	
	[SerializeField] private GameObject ExitTitle;
	
	public static void Show(bool pShowQuitButton)
	{
		// Saves before anything else, so progress is kept even when the app quits a few lines
		// later.
		Player.Current.Save(true, false);
		QuitWindow window  = GUIManager.Instance.GetWindow<QuitWindow>();
		window.QuitButton.gameObject.SetActive(pShowQuitButton);
		window.ExitTitle.SetActive(pShowQuitButton);
		window.UpdateBanners(true);
		if (window.banners == null || window.myFile == null)
		{
			// Without banners, a request that hides the quit button does nothing.
			if (pShowQuitButton)
				NativeTools.QuitApplication();
		}
		else
			window.Open();
	}

	protected override void Awake()
	{
		base.Awake();
		closeButton.onClick.AddListener(Close);
		QuitButton.onClick.AddListener(QuitButtonClick);
		MoreAppsButton.onClick.AddListener(MoreAppsButtonClick);
	}

	public override void OnShow()
	{
		UpdateBanners(true);
		base.OnShow();
		WindowBackground.Show(true, this);
		if (myFile != null)
			BannerRouter.SetEvent(RouterEvent.SHOWB, myFile.check);
		// More Apps is shown only when offers are already cached.
		MoreAppsButton.gameObject.SetActive(TapjoyMimenia.OffersCached);
		opened = true;
		if (banners == null || myFile == null)
		{
			// The quit button being active means this window was opened to quit, so the app exits.
			// Otherwise the window just closes.
			if (QuitButton.gameObject.activeSelf)
				NativeTools.QuitApplication();
			else
				Close();
		}
	}

	public override void OnHide()
	{
		base.OnHide();

		opened = false;
	}

	void QuitButtonClick()
	{
		NativeTools.QuitApplication();
	}

	void MoreAppsButtonClick()
	{
		TapjoyMimenia.ShowOffers();
		Close();
	}
}
