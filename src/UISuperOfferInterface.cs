/*
 * Shows the running special offer in a popup. Show stores the offer and opens the window, OnShow
 * fills the amount, prices and sale percent and wires the buttons, and BeforeClose clears them.
 * Update polls SpecialOffers.offertime every 0.5, feeds the remaining time to the progress bar and
 * closes the window when it reaches zero.
 */
using DG.Tweening;
using Mimenia.SDK.Data;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Gameplay;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Prime31;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;
using UI.ScrollSlot;

public class UISuperOfferInterface : WindowBase
{
	[SerializeField] private Button closeButton;
	[SerializeField] private Button buyNowButton;
	[SerializeField] private Text timeCountText;
	[SerializeField] private Text saleValueText;
	[SerializeField] private Text oldPrice;
	[SerializeField] private Text newPrice;
	[SerializeField] private Text salePercent;
	[SerializeField] private UIProgressbar progressbar;
	private OfferType myOffer;

	private void BuyDiamondsNow ()
	{
		if (myOffer != null && myOffer.myGood != null)
		{
			// The good's tag goes to IAPWrapper, and the window closes whether or not an offer was
			// set.
			IAPWrapper.Purchase(myOffer.myGood.tag);
		}
		else
		{
			Debug.LogError("offer is null");
		}
		Close();
	}

	/// <summary>
	/// myOffer must be set before Open, because OnShow reads it.
	/// </summary>
	public void Show (OfferType pOffer)
	{
		myOffer = pOffer;
		Open();
	}

	public override void OnShow()
	{
		// Listeners are added on each show and removed in BeforeClose, so they do not pile up.
		buyNowButton.onClick.AddListener(BuyDiamondsNow);
		closeButton.onClick.AddListener(() => { Close();});

		saleValueText.text = myOffer.myGood.amount.ToString();
		oldPrice.text = myOffer.baseGood.price;
		newPrice.text = myOffer.myGood.price;
		salePercent.text = string.Format("-{0}%", myOffer.sale);
		progressbar.SetMax(myOffer.offerTime);

		base.OnShow();
	}

	protected override void BeforeClose ()
	{
		myOffer = null;
		buyNowButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		UIMainInterface.MainInterface.SpecialOfferButton.GetComponent<EnhancedButton>().Pump();
		base.BeforeClose();
	}


	private float _tm = -1f;

	void Update()
	{
		if (_tm > 0)
		{
			_tm -= Time.deltaTime;
		}
		else
		{
			
			_tm = 0.5f;
			long dt = SpecialOffers.offertime - Clocks.time;
			if (dt <= 0)
			{
				dt = 0;
				Close();
				Debug.Log("<color=white>Offer</color> close window");
			}
			progressbar.SetProgress((int) dt);
		}
	}
}
