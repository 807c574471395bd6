/*
 * Shows a progress window for one or more production queues, or for a bare countdown, with a
 * speed-up button and, when several queues are busy, a mass speed-up panel. In queue mode, Open
 * subscribes to the given ComponentJobQueueData array. RefreshFirstJob then picks the busy queue
 * with the smallest timer and hooks only that queue's begin, update and finish events; these drive
 * SetProgress until the job finishes and the window closes. In countdown mode the RTimer coroutine
 * drives SetProgress instead. Both modes store onSpeedUp and speedUpPrice delegates for the
 * buttons and price labels, and OnHide clears them and unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIProgressInterface : WindowBase, ITargetedWindow
{
    [SerializeField] private Text titleText = null;
    [SerializeField] private RectTransform mainPanel = null;
    /// <summary>
    /// Captured in Awake; Open chooses between this and secondaryPosition according to the MoveUp
    /// settings flag.
    /// </summary>
    private Vector2 normalPosition;
    [SerializeField] private Vector2 secondaryPosition = Vector2.zero;
    [SerializeField] private new MainSlider slider = null;
    [SerializeField] private Text timeText = null;
    [SerializeField] private Button speedUpButton = null;
    [SerializeField] private GameObject priceIcon = null;
    [SerializeField] private Text priceText = null;
    [SerializeField] private RectTransform massSpeedupPanel = null;
    [SerializeField] private Image massSpeedupIcon = null;
    [SerializeField] private Text massSpeedupCount = null;
    [SerializeField] private Button massSpeedUpButton = null;
    [SerializeField] private GameObject massPriceIcon = null;
    [SerializeField] private Text massPriceText = null;
    /// <summary>
    /// Total length in seconds of the shown job and the slider's denominator, replaced by SetMax on
    /// each job begin or timer start.
    /// </summary>
    private int max = 60;

    private ComponentJobQueueData[] jobsData;
    private ComponentJobQueueData firstJob;
    /// <summary>
    /// Last drawn prices, so a label is rewritten only when its value changes; -1 means nothing has
    /// been drawn yet.
    /// </summary>
    private int lastPrice = -1;
    private int lastMassPrice = -1;
    /// <summary>
    /// Number of queues in jobsData that currently have a job; more than one shows the mass
    /// speed-up panel.
    /// </summary>
    private int activeJobs = 0;

    /// <summary>
    /// Set by each Open overload; the bool argument selects a mass speed-up (true) or a single one
    /// (false).
    /// </summary>
    private Action<bool> onSpeedUp;
    private Func<bool, int> speedUpPrice;

    public UIProgressInterface() {}

    /// <summary>
    /// Detaches handlers from the old first job, then keeps the queue with the smallest Timer among
    /// those that have a job. The loop runs from the end and uses a strict comparison, so for
    /// timers [30, 10, 10] index 2 wins. When the pick changes it calls JobBegin, which calls back
    /// here; that second pass finds the same job and stops.
    /// </summary>
    private void RefreshFirstJob()
    {
        var prevFirst = firstJob;
        if (firstJob != null)
        {
            firstJob.OnProduceUpdate -= JobUpdate;
            firstJob.OnProduceBegin -= JobBegin;
            firstJob.OnProduceFinish -= JobFinish;
        }

        activeJobs = 0;
        firstJob = null;

        // After Unsubscribe, this pass only detaches the old handlers and leaves firstJob null.
        if (jobsData == null)
            return;

        var minTime = int.MaxValue;
        for (var i = jobsData.Length - 1; i >= 0; i--)
        {
            var job = jobsData[i];
            if (job == null || !job.GotJob())
                continue;
            var ej = job.GetCurrentJob();
            activeJobs++;
            var time = ej.Timer;
            if (time < minTime)
            {
                firstJob = jobsData[i];
                minTime = time;
            }
        }

        if (firstJob != null)
        {
            firstJob.OnProduceUpdate += JobUpdate;
            firstJob.OnProduceBegin += JobBegin;
            firstJob.OnProduceFinish += JobFinish;
        }
        if (prevFirst != firstJob && firstJob != null)
        {
            JobBegin(firstJob, firstJob.GetCurrentJob());
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Both buttons copy firstJob and onSpeedUp before Close, because OnHide, if it runs during
        // Close, clears onSpeedUp and its Unsubscribe clears firstJob. The single speed-up
        // restores firstJob so SpeedUp can still use it, then drops it again unless the action
        // reopened the window.
        speedUpButton.onClick.AddListener(() =>
        {
            var jd = firstJob;
            var action = onSpeedUp;
            Close();
            firstJob = jd;
            action.Execute(false);
            if (!IsOpened)
                firstJob = null;
        });
        massSpeedUpButton.onClick.AddListener(() =>
        {
            var action = onSpeedUp;
            Close();
            action.Execute(true);
        });
        normalPosition = mainPanel.localPosition;
    }

    public void SetMax(int _max)
    {
        max = _max;
    }

    /// <summary>
    /// Sets the slider to the elapsed share: with max 60 and 15 seconds left the value is (60 - 15)
    /// / 60 = 0.75, animated over 0.5 seconds when not instant. Price labels show the localized
    /// "free" text for a price of zero or less.
    /// </summary>
    public void SetProgress(int _seconds, bool _instant = true)
    {
        timeText.text = Clocks.SecToTime(_seconds);
        if (_instant)
            slider.value = (float) (max - _seconds)/max;
        else
            slider.SetAnimated((float) (max - _seconds)/max, 0.5f, Easing.easeOutElastic);
        priceText.gameObject.SetActive(speedUpPrice != null);
        if (speedUpPrice != null)
        {
            var price = speedUpPrice(false);
            if (price != lastPrice)
            {
                if (price > 0)
                {
                    priceIcon.SetActive(true);
                    priceText.text = price.ToString();
                }
                else
                {
                    priceIcon.SetActive(false);
                    priceText.text = Language.Get("free");
                }
            }
            lastPrice = price;

            // The mass price is computed only while the mass panel is visible, so lastMassPrice
            // does not change while the panel is hidden.
            if (massSpeedupPanel.gameObject.activeSelf)
            {
                price = speedUpPrice(true);
                if (price != lastMassPrice)
                {
                    if (price > 0)
                    {
                        massPriceIcon.SetActive(true);
                        massPriceText.text = price.ToString();
                    }
                    else
                    {
                        massPriceIcon.SetActive(false);
                        massPriceText.text = Language.Get("free");
                    }
                }
                lastMassPrice = price;
            }
        }
    }

    /// <summary>
    /// Replaces any earlier queues and closes the window when none of the new queues has a job.
    /// </summary>
    public void Subscribe(ComponentJobQueueData[] _jobsData)
    {
        Unsubscribe();
        jobsData = _jobsData;

        RefreshFirstJob();

        if (firstJob == null)
        {
            Debug.Log("No job data found");
            Close();
        }
    }

    /// <summary>
    /// Clearing jobsData and rerunning RefreshFirstJob detaches the handlers and resets firstJob
    /// and activeJobs.
    /// </summary>
    public void Unsubscribe()
    {
        if (jobsData == null)
            return;
        jobsData = null;

        RefreshFirstJob();
    }

    /// <summary>
    /// Closes as soon as the followed job finishes, even when other queues are still busy.
    /// </summary>
    private void JobFinish(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        SetProgress(0);
        Close();
    }

    /// <summary>
    /// Runs both when a new job begins on the followed queue and for the first draw. It re-picks
    /// the first job, shows an xN count when more than one queue is busy, then takes max and
    /// progress from the job's Length and Timer.
    /// </summary>
    private void JobBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        if (_entityJob == null)
            return;

        RefreshFirstJob();
        massSpeedupPanel.gameObject.SetActive(activeJobs > 1);
        if (massSpeedupPanel.gameObject.activeSelf)
        {
            massSpeedupCount.text = string.Format("x{0}", activeJobs);
        }

        SetMax(_entityJob.Length);
        SetProgress(_entityJob.Timer);
    }

    private void JobUpdate(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        SetProgress(_entityJob.Timer, false);
    }

    private int SpeedUpPrice(ComponentJobQueueData[] _jobs, bool _isMass)
    {
        return _isMass ? GamePricing.SpeedUpPrice(_jobs) : GamePricing.SpeedUpPrice(firstJob);
    }

    /// <summary>
    /// A failed speed-up calls UIBank.ShowGem.
    /// </summary>
    private void SpeedUp(ComponentJobQueueData[] _jobs, bool _isMass)
    {
        var success = _isMass ? TrySpeedUp(_jobs) : TrySpeedUp(firstJob);
        if (!success)
            UIBank.ShowGem();
    }

    /// <summary>
    /// Returns true with nothing done when there is no queue, entity or job, so the caller shows no
    /// bank prompt. The next entity is looked up before SpeedUp, while the current job's ID is
    /// still available, and is selected afterwards unless the entity is a Clicker.
    /// </summary>
    public static bool TrySpeedUp(ComponentJobQueueData _job)
    {
        if (_job == null || _job.Entity == null || !_job.GotJob())
            return true;

        var entity = _job.Entity;
        var next = entity.GetNextByCategory(true, _job.GetCurrentJob().ID);
        if (!_job.SpeedUp())
            return false;

        if (next != null && entity.EntityData.Category != EntityCategory.Clicker)
            next.GetData<ComponentMapObjectData>().OnObjectSelect();
        return true;
    }

    /// <summary>
    /// Removes the combined price in bank currency once, and only when that succeeds runs
    /// DoCurrentJob on each non-null queue.
    /// </summary>
    public static bool TrySpeedUp(ComponentJobQueueData[] _jobs)
    {
        var price = GamePricing.SpeedUpPrice(_jobs);
        if (
            Player.Current.Items.RemoveItem(ItemDatabase.instance.bankCurrencyId, price, _jobs[0] != null ? _jobs[0].Entity.ViewGameObject : null,
                StatisticTag.JobFinish))
        {
            var jobs = _jobs.ToArray();
            foreach (var current in jobs)
            {
                if (current != null)
                    current.DoCurrentJob();
            }
            return true;
        }
        return false;
    }

    public override void Open(EntityBase _entity)
    {
        if (_entity == null)
            return;

        Open(new[] {_entity});
    }

    /// <summary>
    /// Keeps entity order by index; entries stay null where an entity has no ComponentJobQueueData,
    /// and RefreshFirstJob skips them.
    /// </summary>
    public bool Open(IList<EntityBase> _entities)
    {
        if (_entities == null || _entities.Count == 0)
            return false;

        var array = new ComponentJobQueueData[_entities.Count];
        for (var i = _entities.Count - 1; i >= 0; i--)
        {
            array[i] = _entities[i].GetData<ComponentJobQueueData>();
        }

        return Open(array);
    }

    /// <summary>
    /// If the window fails to open after Subscribe, the subscription is undone and false is
    /// returned. The delegates capture _jobs, so a mass action covers every queue passed here,
    /// while a single action uses firstJob at click time.
    /// </summary>
    public bool Open(ComponentJobQueueData[] _jobs)
    {
        if (_jobs == null || _jobs.Length == 0)
            return false;

        Subscribe(_jobs);

        if (firstJob != null)
        {
            base.Open();
            if (!IsOpened)
            {
                Unsubscribe();
                return false;
            }
            mainPanel.localPosition = (Settings & SettingsGUI.MoveUp) > 0 ? secondaryPosition : normalPosition;
            onSpeedUp = b =>
            {
                SpeedUp(_jobs, b);
            };
            speedUpPrice = b => SpeedUpPrice(_jobs, b);

            titleText.enabled = true;
            // Farm entities are titled by the item their current job produces; other entities use
            // their own name.
            titleText.text = firstJob.Entity.EntityData.Category == EntityCategory.Farm
                ? firstJob.GetCurrentJob().AsItem.name.CapitalLocalize()
                : firstJob.Entity.EntityData.name.CapitalLocalize();
            massSpeedupIcon.sprite = firstJob.Entity.EntityData.icon;
            speedUpButton.gameObject.SetActive(true);
            JobBegin(firstJob, firstJob.GetCurrentJob());
            return true;
        }
        Close();
        Unsubscribe();
        return false;
    }

    /// <summary>
    /// Countdown mode with no queue data, refused when _finishTime has already passed. The speed-up
    /// ignores the mass flag and the mass panel stays hidden. Without _speedupPrice, the price
    /// comes from GamePricing for the seconds still remaining.
    /// </summary>
    public bool Open(long _finishTime, int _length, string _name = null, Action _onSpeedUp = null,
        Func<int> _speedupPrice = null)
    {
        if (Clocks.time > _finishTime)
            return false;

        Open();
        if (!IsOpened)
            return false;

        mainPanel.localPosition = ((Settings & SettingsGUI.MoveUp) > 0 ? secondaryPosition : normalPosition);

        if (_name != null)
        {
            titleText.enabled = true;
            titleText.text = _name;
        }
        else
        {
            titleText.enabled = false;
        }
        speedUpButton.gameObject.SetActive(_onSpeedUp != null);
        massSpeedupPanel.gameObject.SetActive(false);

        if (_onSpeedUp != null)
            onSpeedUp = b =>
            {
                _onSpeedUp.Execute();
            };
        else
            onSpeedUp = null;

        if (_speedupPrice != null)
            speedUpPrice = b => _speedupPrice();
        else
            speedUpPrice =
                b =>
                GamePricing.SpeedUpPrice((float) (_finishTime - Clocks.time));

        StartCoroutine(RTimer(_finishTime, _length));
        return true;
    }

    /// <summary>
    /// Draws the start state instantly, waits one frame, then redraws with animation once a second
    /// until Clocks.time reaches _finishTime, and closes. With 100 seconds left and length 300, the
    /// slider starts at 200 / 300.
    /// </summary>
    private IEnumerator RTimer(long _finishTime, int _length)
    {
        SetMax(_length);
        SetProgress((int) (_finishTime - Clocks.time));
        yield return null;
        var waiter = new WaitForSeconds(1f);
        while (_finishTime > Clocks.time)
        {
            SetProgress((int) (_finishTime - Clocks.time), false);
            yield return waiter;
        }
        Close();
    }

    /// <summary>
    /// Deactivates the title's GameObject, while Open only toggles the Text component's enabled
    /// flag, so the title stays hidden on later opens.
    /// </summary>
    public static void HideTitle()
    {
        GetElement<UIProgressInterface>().titleText.gameObject.SetActive(false);
    }

    public override void OnShow()
    {
        GamePricing.PriceCalculationModified += RefreshTimer;
    }

    /// <summary>
    /// Redraws after pricing rules change; in countdown mode firstJob is null and nothing is
    /// redrawn.
    /// </summary>
    private void RefreshTimer()
    {
        var currentJob = firstJob != null ? firstJob.GetCurrentJob() : null;
        if (currentJob != null)
        {
            SetProgress(currentJob.Timer);
        }
    }

    public override void OnHide()
    {
        onSpeedUp = null;
        GamePricing.PriceCalculationModified -= RefreshTimer;
        Unsubscribe();
        StopAllCoroutines();
    }

    /// <summary>
    /// One entity per queue at the same index, null for a null queue, or null overall when nothing
    /// is subscribed.
    /// </summary>
    public EntityBase[] GetTargets()
    {
        if (jobsData == null)
            return null;
        var result = new EntityBase[jobsData.Length];
        for (var i = jobsData.Length - 1; i >= 0; i--)
        {
            result[i] = jobsData[i] != null ? jobsData[i].Entity : null;
        }
        return result;
    }
}
