/*
 * Achievement window. On open it copies and sorts the achievements, fills the first four rows one
 * by one while counting up the earned-level total, then adds the rest hidden and starts listening
 * to the scroll view. On scroll, each row decides its own visibility through HideObj. Each row's
 * claim callback calls ShowAll, so claiming a reward reloads the whole list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIAchievementInterface : WindowBase
{
    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Text farmCount;

    [SerializeField]
    private Text doneCount;

    [SerializeField]
    private GUIList achievementsPool;

    private List<AchievementLine> allAchievments = new List<AchievementLine>();

    [SerializeField]
    private ScrollRect scroller;

    private List<Achievement> achievmentsList
    {
        get
        {
            return Mimenia.SDK.Quests.AchievementManager.Instance.achivements;
        }
    }

    private void ShowAll()
    {
        // Scroll listeners and any running load are stopped before a new load starts, so two loads
        // never run at once.
        this.isLoading = true;
        this.scroller.onValueChanged.RemoveAllListeners();
        this.StopAllCoroutines();
        base.StartCoroutine(this.LoadItemCoroutine());
    }

    private IEnumerator LoadItemCoroutine()
    {
        List<Achievement> tempList = new List<Achievement>(this.achievmentsList);
        tempList.Sort(new Comparison<Achievement>(Achievement.compare));
        int done = 0;
        int total = 0;
        
        for (int j = 0; j < tempList.Count; j++)
        {
            // Finished achievements count all their levels as earned and others count their
            // current level, while total counts every level.
            done += (tempList[j].rewardDone ? tempList[j].levels.Count : tempList[j].level);
            total += tempList[j].levels.Count;
        }
        this.doneCount.text = "0/"+ total.ToString();

        // At most four rows are revealed one by one, sharing AnimationTime between them.
        int lim = (4 <= tempList.Count) ? 4 : tempList.Count;

        int i = 0;
        while (i < lim)
        {
            AchievementLine achieve = this.achievementsPool.getElement(i, true) as AchievementLine;
            this.allAchievments.Add(achieve);
            achieve.Active = true;
            achieve.Init(tempList[i], delegate
            {
                this.ShowAll();
            });
            // The counter rises with integer math: with done 6 and lim 4 it reads 0, 1, 3 and 4
            // before the final 6.
            this.doneCount.text = (done * i/ lim).ToString() + "/" + total.ToString();
            yield return new WaitForSeconds(AnimationTime/lim);
            i++;
        }
        
        this.doneCount.text = done.ToString() + "/" + total.ToString();

        // Scroll tracking begins once the visible rows exist; rows added after this start inactive
        // and are shown by the next scroll check.
        this.LoadAll();
        for (int j = lim; j < tempList.Count; j++)
        {
            AchievementLine achieve = (this.achievementsPool.getElement(j, true) as AchievementLine);
            this.allAchievments.Add(achieve);
            achieve.Active = false;
            achieve.Init(tempList[j], delegate ()
            {
                this.ShowAll();
            });
            // The remaining rows are spread over about half a second in total.
            yield return new WaitForSeconds(0.5f / tempList.Count);
        }
        this.StopAllCoroutines();
        yield break;
    }

    private void LoadAll()
    {
        this.scroller.onValueChanged.AddListener(new UnityAction<Vector2>(this.CheckPosition));
        this.isLoading = false;
    }

    private void CheckPosition(Vector2 scrollPos)
    {
        for (int i = this.allAchievments.Count - 1; i >= 0; i--)
        {
            this.allAchievments[i].HideObj();
        }
    }

    private void CloseWindow()
    {
        this.Close();
    }

    protected override void Awake()
    {
        UIAchievementInterface.instance = this;
        base.Awake();
    }

    private void OnEnabled()
    {
    }

    private void OnDisable()
    {
    }

    public override void OnShow()
    {
        this.closeButton.onClick.AddListener(new UnityAction(this.CloseWindow));
    }

    public override void OnHide()
    {
        foreach (AchievementLine line in this.allAchievments)
        {
            line.Active = false;
        }
        RectTransform componentInChildren = this.achievementsPool.GetComponent<RectTransform>();
        // Resets the list's scroll position for the next open.
        componentInChildren.localPosition = new Vector3(0f, 165f, 0f);
        this.scroller.onValueChanged.RemoveAllListeners();
    }

    public override void Open()
    {
        // Below the required level only a floating notice with that level shows. Otherwise the
        // window is activated and loading begins before base.Open.
        if (Mimenia.SDK.Player.Current.level >= Mimenia.SDK.Player.Current.Achievements.appearLevel)
        {
            UIAchievementInterface.instance.gameObject.SetActive(true);
            UIAchievementInterface.instance.ShowAll();
            base.Open();
        }
        else
        {
            SoaringText.instance.Init(Mimenia.SDK.Player.Current.Achievements.appearLevel, 1f);
        }
    }

    private static UIAchievementInterface instance;
}
