/*
 * Countdown window shown while the trader is unavailable. Each frame it shows the remaining time
 * and the gem price to skip it, and it closes itself once the trader is available. Its button pays
 * that price to speed the trader up.
 */
using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UISpeedUpAborigebe : WindowBase
{
    public Text TitleText;

    public Text TimerText;

    public Text PriceText;

    public Button SpeedUpButton;

    public Image ProgressBar;

    private IEnumerator UpdateTimer()
    {
        while (!Trader.Current.IsAvailable)
        {
            // Remaining seconds are rounded up, so 90.2 seconds is shown and priced as 91.
            int sec = Mathf.CeilToInt((float)(Trader.Current.NextAvailable - DateTime.Now).TotalSeconds);
            this.PriceText.text = GamePricing.SpeedUpPrice(sec).ToString();
            this.TimerText.text = Clocks.SecToTime(sec);
            yield return null;
        }
        this.Close();
        yield break;
    }

    public override void ShowShadow()
    {
        WindowBackground.ShowTransparent(this);
    }

    public override void Open()
    {
        // Opens only while the next availability time has not passed; otherwise a waiting notice
        // appears.
        if (Trader.Current.NextAvailable >= DateTime.Now)
        {
            base.Open();
        }
        else
        {
            SoaringText.instance.Init(Language.Get("tuzeme_wait", new string[0]));
        }
    }

    public override void OnShow()
    {
        base.StartCoroutine(this.UpdateTimer());
        this.TitleText.gameObject.SetActive(true);
        this.TitleText.text = Language.Get("aborigen_title", new string[]{});
        this.ProgressBar.fillAmount = 1f;
        this.SpeedUpButton.onClick.AddListener(delegate ()
        {
            // The price is recomputed at click time, so it matches the current countdown.
            int sec = Mathf.CeilToInt((float)(Trader.Current.NextAvailable - DateTime.Now).TotalSeconds);
            Payment.Pay(new Item(Player.Current.Items.Gems.id, GamePricing.SpeedUpPrice(sec)), StatisticTag.SPEEDUP_TRADER, new Payment.EventHandler(Trader.Current.SpeedUp), null, Trader.Current.gameObject);
            // The window closes right after Pay is called, whether or not the payment completes.
            this.Close();
        });
    }

    public override void OnHide()
    {
        // OnShow adds a new anonymous listener each time, so all listeners are removed here to
        // keep them from stacking.
        this.SpeedUpButton.onClick.RemoveAllListeners();
    }
}
