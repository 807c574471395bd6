/*
 * Shows the countdown for a board quest that is still waiting. Init stores the quest and its index
 * and reads the full regeneration time as max. A coroutine then refreshes the time, the slider and
 * the speed-up price every second until no time remains. The speed-up button pays gems to finish
 * the wait early.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

public class UIQuestProgressBar : MonoBehaviour
{
    [SerializeField] UnityEngine.UI.Text timeText;
    [SerializeField] UnityEngine.UI.Text priceText;
    [SerializeField] ExpSlider slider;
    [SerializeField] UnityEngine.UI.Button speedUpButton;

    private QuestInfo questInfo;
    private float max;
    private GameObject myObject;
    private StatisticTag myTag;

    private long delta;
    private int myIndex = -1;

    /// <summary>
    /// Toggles the parent object, so the whole bar container shows or hides.
    /// </summary>
    public bool Active
    {
        set
        {
            transform.parent.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// A null quest stops updates and leaves the labels as they were. Listeners are reset so the
    /// button holds only one SpeedUp, and any earlier coroutine is stopped before a new one starts.
    /// </summary>
    public void Init(QuestInfo _questInfo, int index, GameObject pObject, StatisticTag pStatisticTag)
    {
        myObject = pObject;
        myTag = pStatisticTag;
        max = Player.Current.BoardQuests.GetTastRegenTime;
        questInfo = _questInfo;
        myIndex = index;

        if (questInfo == null)
        {
            StopAllCoroutines();
            return;
        }

        SetProgress(questInfo.time);

        speedUpButton.onClick.RemoveAllListeners();
        speedUpButton.onClick.AddListener(SpeedUp);

        StopAllCoroutines();
        StartCoroutine(UpdateProgress());
    }

    /// <summary>
    /// The gem price comes from the quest's time. On payment, the quest is sped up through the
    /// index stored by Init. If the quest is gone or its time has passed, the bar is hidden.
    /// </summary>
    void SpeedUp()
    {
        if (questInfo != null && questInfo.time > Clocks.time)
        {
            Payment.Pay(new Item(Player.Current.Items.Gems.id, GamePricing.SpeedUpPrice(QuestType.BOARD, questInfo.time)), StatisticTag.SPEED_UP, delegate
            {
               Player.Current.BoardQuests.SpeedUpQuest(questInfo, myIndex);
            }, null, Airplane.instance.gameObject);
        }
        else
        {
            Active = false;
        }
    }

    /// <summary>
    /// delta is the remaining seconds. The slider shows the elapsed fraction; for example, max 600
    /// and delta 150 give (600 - 150) / 600 = 0.75.
    /// </summary>
    void SetProgress(long _seconds)
    {
        delta = _seconds - Clocks.time;

        timeText.text = Clocks.SecToTime(delta);

        slider.value = (max - delta) / max;

        if (questInfo != null)
            priceText.text = GamePricing.SpeedUpPrice(QuestType.BOARD, _seconds) + "";
    }

    /// <summary>
    /// Stops once delta reaches zero or below, leaving the last values on screen.
    /// </summary>
    IEnumerator UpdateProgress()
    {
        while (delta > 0)
        {
            yield return new WaitForSeconds(1);
            SetProgress(questInfo.time);
        }
    }
}
