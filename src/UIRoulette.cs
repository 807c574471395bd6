/*
 * Prize wheel window: a one-second hinge motor spins a physics wheel, and when it slows the sector
 * that last ended a collision wins. doRoll spins, claims a prize or shows a banner, depending on
 * Polo.state. Update blinks the rim lights and ends the spin; the static rolling flag is also read
 * by LookDown.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRoulette : WindowBase
{
    [SerializeField]
    Color[] colors;
    [SerializeField]
    RectTransform detector;
    [SerializeField]
    Button closeButton;
    [SerializeField]
    Button rollButton;
    [SerializeField]
    Button rollButton2;

    public Image pointImage;
    Image[] pointImages;
    public Transform roll;
    HingeJoint2D joy;
    public Rigidbody2D rollerCircle;
    public Text muxText;
    public UILocale extraBtnText;
    public Item[] prizes;
    public static bool rolling = true;
    bool init = false;

    void ReGenPoints()
    {
        if (pointImages == null)
        {
            // Builds 24 rim lights once: of angles i × 11.25° for i from 32 to 0, multiples of 4
            // are skipped, and the template becomes the first light.
            float len = pointImage.rectTransform.anchoredPosition.magnitude;
            pointImages = new Image[24];
            Image mimg = null;
            int gno = 0;
            for (int i = 32; i >= 0; i--)
                if (i % 4 != 0)
                {
                    if (mimg == null)
                        mimg = pointImage;
                    else
                        mimg = Instantiate(pointImage.gameObject).GetComponent<Image>();
                    mimg.transform.SetParent(roll, false);
                    mimg.transform.localScale = Vector3.one;
                    mimg.rectTransform.anchoredPosition = new Vector2(Mathf.Sin(Mathf.PI * i * 0.0625f) * len, Mathf.Cos(Mathf.PI * i * 0.0625f) * len);
                    pointImages[gno++] = mimg;
                }

        }
    }

    float f;
    int strt;
    void Update()
    {
        // The rest runs at most every 0.25 s, for both the lights and the stop check.
        f -= Time.deltaTime;
        if (f < 0) f = 0.25f;
        else return;
        strt++;
        if (strt > 3) strt = 0;
        // Light i shows colors[(strt + i) % 4], so colors needs at least four entries.
        for (var i = 0; i < pointImages.Length; i++)
            pointImages[i].color = colors[(strt + i) % 4];
        if (rolling)
        {
            // Stops in two phases: first |angularVelocity| must fall below 100, then a later tick
            // stops once it is at most 10.
            if (_roll)
            {
                if (rollerCircle.angularVelocity * rollerCircle.angularVelocity <= 100)
                    StopRolling();
            }
            else
                if (rollerCircle.angularVelocity < 100 && rollerCircle.angularVelocity > -100)
                _roll = true;
        }
    }

    void StopRolling()
    {
        rolling = false;
        _roll = false;
        rollerCircle.angularVelocity = 0;
        Polo.SetBonus(UIRouletteSector.LastCollided.myItem);
        ReFillPrizes(false);
    }

    protected override void Awake()
    {
        base.Awake();
        joy = roll.GetComponent<HingeJoint2D>();
        ReGenPoints();
    }

    public override void OnShow()
    {
        base.BeforeShow();
        closeButton.onClick.AddListener(() => { Close(); });
        rollButton.onClick.AddListener(doRoll);
        rollButton2.onClick.AddListener(doRoll);
        joy.useMotor = false;
        rolling = false;
        // The sectors are reshuffled unless a prize is waiting to be claimed.
        ReFillPrizes(Polo.state != PoloState.getprize);
    }
    void ReFillPrizes(bool change = true)
    {
        if (change || !init)
        {
            var secs = GetComponentsInChildren<UIRouletteSector>(true);
            List<Item> lst = new List<Item>(prizes);
            foreach (var i in secs)
            {
                // Each sector takes a distinct prize from a shrinking copy, so prizes must hold at
                // least as many items as there are sectors.
                var no = Random.Range(0, lst.Count - 1);
                i.Init(lst[no]);
                lst.RemoveAt(no);
            }
            // A pending award goes into the third sector, with the wheel body rotated to -22.5°.
            if (Polo.awardItem != null)
            {
                rollerCircle.MoveRotation(-22.5f);
                secs[2].Init(Polo.awardItem);
            }
        }
        extraBtnText.Localize("roulete_" + Polo.state);
        muxText.text = "X" + Polo.multiplier;
        init = true;
    }


    public override void OnHide()
    {
        base.OnHide();
        closeButton.onClick.RemoveAllListeners();
        rollButton.onClick.RemoveAllListeners();
        rollButton2.onClick.RemoveAllListeners();
    }
    /// <summary>
    /// Загрузка данных и открытие окна
    /// </summary>
    public void LoadData()
    {
        Open();
    }

    void doRoll()
    {
        switch (Polo.state)
        {
            case PoloState.roll:
                // A spin also starts while the wheel still turns faster than 100 either way,
                // giving it another push.
                if (!rolling || rollerCircle.angularVelocity > 100 || rollerCircle.angularVelocity < -100)
                    StartCoroutine(roller());
                break;
            case PoloState.getprize:
                Polo.AddItems();
                Close();
                break;
            default:
                Polo.ShowBanner();
                Close();
                break;
        }
    }

    System.Collections.IEnumerator roller()
    {
        rolling = true;
        joy.useMotor = true;
        yield return new WaitForSeconds(1);
        joy.useMotor = false;
    }

    bool _roll;

    /// <summary>
    /// Статическое окрытие окна
    /// </summary>
    public static void Show()
    {
        GUIManager.Instanse.GetWindow<UIRoulette>().LoadData();
    }
}
