/*
 * Area unlock window built on the repair boat window. When the level allows, Init fills its texts
 * and price rows from the area's unlock price; otherwise it shows the minimum level. While the
 * window stays active, a coroutine plays a random animator state every 8 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;

public class UIExtendBigAreaInterface : UIRepairBoatInterface
{
    protected Area myArea;
    protected int minLevel;

    [SerializeField]
    private Animator _myAnimator;

    protected void ExtendStorage()
    {
        AreaManager.unlockedAreas[myArea.GetIndex] = true;
        AreaManager.instance.ApplyAreasToMap(true);

        myArea.ToggleHighlight(false);
        Close();
    }

    /// <summary>
    /// Replaces the base Upgrade, so the window is closed by ExtendStorage instead of right away.
    /// </summary>
    public override void Upgrade()
    {
        Payment.Pay(needs, StatisticTag.AREA_UNLOCK, ExtendStorage, null, AreaManager.instance.gameObject, true);
    }

    protected virtual void Init(Area area)
    {
        needsPrefab.Clear();

        myArea = area;

        minLevel = AreaManager.instance.Areas[myArea.GetIndex].minLevel;
        if (Player.Current.level >= minLevel)
        {
            questionText.text = Language.Get("buy_area_question");
            titleText.text = Language.Get("extend_farm");

            upgradeButton.gameObject.SetActive(true);
            needs = AreaManager.instance.Areas[myArea.GetIndex].unlockPrice;

            // The window is opened before the base Init fills the rows. The animation starts only
            // if this object is active after that.
            GUIManager.Instanse.GetWindow<UIExtendBigAreaInterface>().Open();
            Init();
            StopAllCoroutines();
            if(gameObject.activeSelf)
                StartCoroutine(UpdateAnimation());
        }
        else
        {
            SoaringText.instance.Init(minLevel, 1);
            SoaringText.instance.hideMessage += instance_hideMessage;
        }
    }
    protected void instance_hideMessage()
    {
        myArea.ToggleHighlight(false);
    }

    private void OnEnabled()
    {

    }

    private void OnDisable()
    {

    }

    public override void OnHide()
    {
        myArea.ToggleHighlight(false);
        base.OnHide();
    }

    public static void Show(Area area)
    {
        GUIManager.Instanse.GetWindow<UIExtendBigAreaInterface>().Init(area);
    }

    private void StartRandomAnimation()
    {
        // Integer Range excludes the upper bound, so states named 1 to 4 are picked; CrossFade
        // with 0 switches at once.
        int index = Random.Range(1, 5);
        _myAnimator.CrossFade(index.ToString(), 0f);
    }
    private IEnumerator UpdateAnimation()
    {
        while (true)
        {
            StartRandomAnimation();
            yield return new WaitForSeconds(8);
        }
    }
}
