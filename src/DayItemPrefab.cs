/*
 * One cell of the daily bonus strip. Show hides the cell when its x falls outside the window's
 * borders. Only for visible cells does it look up that day's bonus and draw it with the day label
 * and highlight states.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class DayItemPrefab : ItemPrefab
{
    private void Init(Item bonus, int day, int currentDay)
    {
        this.countText.text = bonus.Count.ToString();
        this.image.sprite = bonus.Data.icon;
        // Days are zero-based here, so day 0 is labelled as day 1.
        this.dayText.text = string.Format(Language.Get("daily_day", new string[0]), day+1);
        // With currentDay 2, day 2 gets the marker, days 0 to 2 get the current background and day
        // 3 onward gets the next background.
        this.currentDayImage.enabled = (day == currentDay);
        this.currentBG.enabled = (day <= currentDay);
        this.nextBG.enabled = (day > currentDay);
    }

    public bool Active
    {
        get
        {
            return this.activePanel.activeSelf;
        }
        set
        {
            this.activePanel.SetActive(value);
        }
    }

    public void Show(int day = 0)
    {
        this.myPos = transform.position;
        this.Active = (this.myPos.x > UIDailyBonus.LeftBorder & this.myPos.x < UIDailyBonus.RightBorder);
        this.myDay = day;
        if (this.Active)
        {
            ClickerManager.Bonus bonus = ClickerManager.Instance.DailyBonusFind(day);
            // A bonus with any gems is shown as gems alone; otherwise its coins are shown.
            Item item = (bonus.Gems > 0) ? new Item(Mimenia.SDK.Player.Current.Items.Gems.id, bonus.Gems) : new Item(Mimenia.SDK.Player.Current.Items.Coins.id, bonus.Coins);
            this.Init(item, day, EntityDaily.Current.InARow);
        }
    }

    [SerializeField]
    private Image currentDayImage;

    [SerializeField]
    private Image currentBG;

    [SerializeField]
    private Image nextBG;

    [SerializeField]
    private Text dayText;

    [SerializeField]
    private GameObject activePanel;

    private Vector3 myPos;

    public int myDay;
}
