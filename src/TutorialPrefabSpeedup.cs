/*
 * Tutorial prefab that walks the player through speeding up a job on a target entity. OnBegin
 * picks the target job, can make time prices free, and sets the stage from whether the job is
 * running and whether the speed-up button already targets it. The button's show and hide
 * callbacks, the job's produce-finish event and, for builders, entity destruction change the
 * stage. UpdateStage then redraws arrows, dialogs and camera limits for that stage. OnEnd clears
 * the callbacks, handlers, UI and camera permissions.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;

public class TutorialPrefabSpeedup : TutorialPrefab
{
    private enum StageType
    {
        /// <summary>
        /// Выбор объекта
        /// </summary>
        Select,
        /// <summary>
        /// Нажатие на спидап
        /// </summary>
        DoSpeedup,
        /// <summary>
        /// Нажатие на "открыть палатки"
        /// </summary>
        OpenUp
    }

    public const string Name = "Entities/SpeedUp";

    public StringLocale TextNoJobs;
    public StringLocale TextTap;
    public StringLocale TextSpeedup;

    [Header("Misc")]
    public bool UnblockOpenPart;
    public bool UnblockSpeedUpPart;
    public bool InstantComplete;
    public bool OpenTents = true;
    public bool FreeSpeedup;

    [HideInInspector]
    public GameObject SpeakerObject;

    private StageType stage;
    private ComponentJobQueueData job;

    protected override void OnBegin()
    {
        job = null;
        // Takes the first target whose job queue has a running job. If none has one, job ends up
        // as the last target's queue, which may be null or idle.
        for (int i = 0; i < Owner.Targets.Count; i++)
        {
            job = Owner.Targets[i].GetData<ComponentJobQueueData>();
            if (job != null && job.GotJob())
            {
                break;
            }
        }

        // With no usable job queue, the step logs an error and completes without adding stages.
        if (job == null)
        {
            Debug.LogError("No targets or targets does not have Job component");
            Complete();
        }
        else
        {
            if (FreeSpeedup)
            {
                GamePricing.TimePriceCalculate += TimePriceCalculate;
            }

            // The stage is Select when the job is running but the button is not aimed at it, and
            // OpenUp when nothing is running.
            if (!UISpeedUpButton.GotTarget(job))
            {
                stage = job.GotJob() ? StageType.Select : StageType.OpenUp;
            }
            else
            {
                stage = StageType.DoSpeedup;
            }
            job.OnProduceFinish += OnFinish;
            // For builders, entity destruction is also watched; OnComplete completes only when the
            // callback passes false.
            if (job.Entity is EntityBuilder)
            {
                job.Entity.OnThisEntityDestroy += OnComplete;
            }
            // These static button callbacks are replaced rather than added to, and OnEnd sets them
            // back to null.
            UISpeedUpButton.OnShow = () =>
            {
                if (UISpeedUpButton.GotTarget(job))
                {
                    stage = StageType.DoSpeedup;
                    UpdateStage();
                }
            };
            UISpeedUpButton.OnHide = () =>
            {
                stage = job.GotJob() ? StageType.Select : StageType.OpenUp;
                UpdateStage();
            };
            AddPause();
            UpdateStage();

            // InstantComplete finishes the current job directly, which may raise OnProduceFinish
            // and move the stage to OpenUp.
            if (InstantComplete)
            {
                job.DoCurrentJob();
            }
        }
    }

    /// <summary>
    /// Hooked only when FreeSpeedup is set, this handler turns any calculated time price into zero.
    /// </summary>
    private void TimePriceCalculate(ref int _price)
    {
        _price = 0;
    }

    /// <summary>
    /// Redraws the hint for the current stage after hiding the previous bubble and panel. It does
    /// nothing once the step is complete, and completes if there is no job.
    /// </summary>
    private void UpdateStage()
    {
        if (IsComplete)
        {
            return;
        }

        if (job == null)
        {
            Complete();
            return;
        }

        BubbleDialog.Hide(Root);
        UITutorialInterface.Hide(true);

        switch (stage)
        {
            case StageType.Select:

                // Camera interaction is limited to the job's entity unless UnblockOpenPart allows
                // everything.
                if (UnblockOpenPart)
                {
                    GameCamera.Allow(this, GameCamera.Restrictions.Everything);
                }
                else
                {
                    GameCamera.Allow(this, GameCamera.Restrictions.None, new EntityBase[] { job.Entity });
                }

                FloatingGUI.ArrowShow(Root, job.Entity.ViewObjectTransform);

                // TextTap goes into a bubble near the first target or speaker when one is found,
                // otherwise into the top-left panel.
                if (_StringLocale.IsAssigned(TextTap))
                {
                    var target = BubbleDialog.GetTarget(Owner.Targets.First(null), SpeakerObject);
                    if (target != null)
                    {
                        BubbleDialog.Show(target, Root, (string)TextTap);
                    }
                    else
                    {
                        UITutorialInterface.Show((string)TextTap, null, UITutorialInterface.TutorialPosition.TopLeft, TriLogic.Any, SpeakerObject);
                    }
                }

                GameCamera.instance.Show(job.Entity.ViewObjectWorldPosition);
                GameCamera.instance.Zoom(GameCamera.ZoomLevel.Close);
                break;
            
            case StageType.DoSpeedup:
                if (UnblockSpeedUpPart)
                {
                    GameCamera.Allow(this, GameCamera.Restrictions.Everything);
                }
                else
                {
                    // Only the speed-up button is allowed as a UI target.
                    UITargets.Clear();
                    UITargets.Add(UISpeedUpButton.Current.gameObject);
                    GameCamera.Allow(this, GameCamera.Restrictions.None, null, UITargets);
                }

                FloatingGUI.ArrowShow(Root, UISpeedUpButton.Current.transform);
                if (_StringLocale.IsAssigned(TextSpeedup))
                {
                    UITutorialInterface.Show((string)TextSpeedup, null,
                        UITutorialInterface.TutorialPosition.TopRight, TriLogic.Any,
                        (UnityEngine.Object)BubbleDialog.GetTarget(Owner.Targets.First(null), SpeakerObject) ?? SpeakerObject);
                }
                break;
            
            case StageType.OpenUp:
                GameCamera.Allow(this, GameCamera.Restrictions.None, new EntityBase[] { job.Entity });
                // When OpenTents is set, OpenUp guides the player back to a builder to start new
                // work. Any other entity, or OpenTents off, completes the step.
                if (job.Entity is EntityBuilder && OpenTents)
                {
                    if (_StringLocale.IsAssigned(TextNoJobs))
                    {
                        UITutorialInterface.Show((string)TextNoJobs, null, UITutorialInterface.TutorialPosition.TopLeft, TriLogic.Any, SpeakerObject);
                    }

                    GUIManager.Instance.CloseAllWindows(false);
                    FloatingGUI.ArrowShow(Root, job.Entity.ViewObjectTransform);
                    GameCamera.instance.Show(job.Entity.ViewObjectWorldPosition);
                    GameCamera.instance.Zoom(GameCamera.ZoomLevel.Close);
                }
                else
                {
                    Complete();
                }
                break;
        }
    }

    protected override void OnEnd()
    {
        GamePricing.TimePriceCalculate -= TimePriceCalculate;
        UITutorialInterface.Hide(true);
        BubbleDialog.Hide(Root);
        UISpeedUpButton.OnShow = null;
        UISpeedUpButton.OnHide = null;
        FloatingGUI.Hide(Root);
        if (job != null)
        {
            job.OnProduceFinish -= OnFinish;
            job.Entity.OnThisEntityDestroy -= OnComplete;
        }
        GameCamera.Disallow(this);
    }

    /// <summary>
    /// A finished job always moves the stage to OpenUp, which completes the step for non-builders.
    /// </summary>
    private void OnFinish(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        stage = StageType.OpenUp;
        UpdateStage();
    }

    private void OnComplete(bool _b)
    {
        if (!_b)
        {
            Complete();
        }
    }
}
