using Mimenia.SDK.Plugins;
using JsonObject = Prime31.JsonObject;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// Крафтер, отвечает за состояние готовности сбора заработка и за центральную иконку, связанную с фабрикой
    /// </summary>
    [RequireComponent(typeof(ComponentJobQueue), typeof(ComponentAnimator))]
    public class EntityCrafter : EntityBase
    {
        public ComponentJobQueueData jobs { get; protected set; }

        /// <summary>
        /// Вызывается, когда возможен сбор с объекта
        /// </summary>
        public static event Action<EntityCrafter> OnReady;

        /// <summary>
        /// Вызывается при сборе с объекта
        /// </summary>
        public static event Action<EntityCrafter> OnCollect;

        /// <summary>
        /// Вызывается, когда у объекта нет текущей работы
        /// </summary>
        public static event Action<EntityCrafter> OnIdle;

        /// <summary>
        /// Вызывается, когда начинается производство
        /// </summary>
        public static event Action<EntityCrafter> OnStart;

        protected override void Init()
        {
            base.Init();
            jobs = GetData<ComponentJobQueueData>(); 
            if (jobs != null)
            {
                var map = GetData<ComponentMapObjectData>();
                if (map != null)
                {
                    // A tap collects output; a tap that collects nothing opens the factory window.
                    map.OnSelectFirst += (_b) => OnClick(jobs, _b);
                    map.OnSelectSecond += (_b) => Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<FactoryInterface>().Open(this);
                }
                var anim = GetData<ComponentAnimatorData>(); // анимация
                if (anim != null)
                {
                    jobs.OnProduceBegin += (_data, _job) => anim.SwitchToState("start");
                    // The end animation plays only when the queue has nothing further to produce.
                    jobs.OnProduceFinish += (_data, _job) => { if (!_data.GotJob()) anim.SwitchToState("end"); };
                }
                jobs.OnProduceBegin += (_data, _job) => OnStart.Execute(this); // заработок начался
                jobs.OnProduceFinish += (_data, _job) => OnReady.Execute(this); // заработок завершен
                // Loaded objects may already hold output, so readiness and idle are signalled on
                // init and again when the view is enabled.
                if (jobs.GotDrop()) OnReady.Execute(this);
                if (jobs.GetCurrentJob() == null) OnIdle.Execute(this);
            }
        }

        protected override void OnViewEnable()
        {
            base.OnViewEnable();
            if (jobs.GotDrop()) OnReady.Execute(this);
            if (jobs.GetCurrentJob() == null) OnIdle.Execute(this);
        }

        private bool OnClick(ComponentJobQueueData _data, bool _isSelf)
        {
            return _isSelf && TryCollect();
        }

        /// <summary>
        /// Собрать ресурсы с сущности
        /// </summary>
        /// <param name="_drop">Какую бумбляшку имеет в виду пользователь, например, при нажатии
        /// на конкретно какую-то мишень. null = нажали по фабрике</param>
        public bool TryCollect(EntityDrop _drop = null)
        {
            if (!jobs.GotDrop()) return false;

            // Effects are held from here on; every failing path must give them out itself.
            Player.Items.EffectDelayBegin();
            if (jobs.Settings.UseBubble)
            {
                if (_drop == null)
                {
                    if (!jobs.ClaimDropAll(true, null, DisplayType.Drop))
                    {
                        // A failed collect of all bubbles still sends OnCollect, while a failed
                        // single drop sends OnReady again.
                        OnCollect.Execute(this);
                        Mimenia.SDK.Player.Current.Items.EffectDelayExecute(Player.Items.EffectDelayEnd());
                        return false;
                    }
                }
                else
                {
                    if (!jobs.ClaimDrop(_drop, false, DisplayType.Drop, true))
                    {
                        OnReady.Execute(this);
                        Mimenia.SDK.Player.Current.Items.EffectDelayExecute(Player.Items.EffectDelayEnd());
                        return false;
                    }
                }
            }
            else if (!jobs.ClaimDropAll(true, null, DisplayType.Normal))
            {
                Mimenia.SDK.Player.Current.Items.EffectDelayExecute(Player.Items.EffectDelayEnd());
                return false;
            }

            // выдать предметы после задержки
            Controller.StartCoroutine(WaitAndDrop(Player.Items.EffectDelayEnd()));
            OnCollect.Execute(this);
            OnIdle.Execute(this); // выключить здание на прогрев
            return true;
        }

        private IEnumerator WaitAndDrop(Mimenia.SDK.Items.PlayerItems.EffectStack stack)
        {
            // небольшая задержка
            yield return new WaitForSeconds(0.4f);
            // после этого создать эффект для пузырьков
            if (BubbleNode != null)
            {
                var icons = BubbleNode.GetComponentsInChildren<IconBubble>();
                foreach (var effect in stack.Stack)
                {
                    // Unknown item IDs keep the effect's default target.
                    var effectItem = ItemDatabase.instance[effect.ID];
                    if (effectItem == null) continue;
                    GameObject target = BubbleNode.gameObject;
                    foreach (var icon in icons)
                        if (icon.GetSprite() == effectItem.icon)
                        {
                            target = icon.gameObject;
                            break;
                        }
                    effect.Object = target;
                }
            }
            // и не забыть после всего выдать
            Mimenia.SDK.Player.Current.Items.EffectDelayExecute(stack);
        }
    }
}
