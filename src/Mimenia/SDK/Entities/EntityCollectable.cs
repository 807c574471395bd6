using Prime31;
using System;
using UnityEngine;
using System.Collections;
using Mimenia.SDK.Plugins;
using JsonObject = Prime31.JsonObject;

namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// Является сущностью типа "Сборщик"
    /// Может быть собран нажатием на него со столького-то количества жизней (то есть если жизней будет больше, нажатие
    /// не приведет к сбору)
    /// </summary>
	[RequireComponent(typeof(ComponentMapObject), typeof(ComponentFilter), typeof(ComponentAnimator))]
    public abstract class EntityCollectable : EntityBase
    {
        protected ComponentAnimatorData anims;                 // Анимация
        private Coroutine CurrentAnimation;                    // текущая анимация
        /// <summary>
        /// Сигнализирует о возможности собрать сущность
        /// </summary>
        public static event Func<EntityCollectable, bool, bool> OnCollect;

        public static event Func<EntityCollectable, IEnumerator> OnCollectAnimation;
        /// <summary>
        /// Сигнализирует о сработавшем сборе сущности в любом случае
        /// </summary>
        public static event Action<EntityCollectable> OnCollected;

        /// <summary>
        /// Максимальное количество жизней сущности
        /// </summary>
        public byte LivesMax { get; protected set; }

        /// <summary>
        /// Количество нужных предметов, чтобы собрать объект
        /// </summary>
        public ItemData ItemRequired { get; protected set; }

        /// <summary>
        /// Каждый раз, когда собирается эта вещь, это значение уменьшается на 1.
        /// Пока жиней вещи осталось больше 0 (то есть минимум два), собрать эту вещь можно
        /// С вещью, у которой осталась всего 1 жизнь, уже нельзя взаимодействовать, и она пропадает за секунду
        /// </summary>
        public byte Lives { get; protected set; }

        /// <summary>
        /// Вытаскивает локальные данные фильтра
        /// </summary>
        private FilterValuesLocalData GetFilter()
        {
            var filter = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(EntityData);
            if (filter == null) { Debug.LogError("FilterValues not found!"); return null; }
            return filter;
        }

        /// <summary>
        /// Перегрузить чтобы добавить дополнительные данные перед тем, как данные проинициализируются
        /// </summary>
        protected override void Init()
        {
            base.Init();
            var data = GetFilter();
            if (data == null) return;
            // Defaults to one life when the filter has no value.
            LivesMax = data.GetValue("Lives", (byte)1);
            ItemRequired = data.GetValue<ItemData>("Required", null);
            Lives = LivesMax;
            anims = GetData<ComponentAnimatorData>();
        }

        /// <summary>
        /// Можно ли собирать?
        /// </summary>
        public virtual bool IsCollectable { get { return true; } }
        /// <summary>
        /// Предназначен просто для того, чтобы проверить, можно ли собирать,
        /// чтобы не запустить серию убираний. Иначе несколько вещей собирались бы сразу.
        /// А это, кхммм, нехорошо.
        /// </summary>
        public virtual bool CanCollect()
        {
            // A running collection animation blocks further collects, so one tap cannot start
            // several.
            if (CurrentAnimation != null) return false;
            // если нужен предмет, то можно собирать, если он есть
            if (ItemRequired == null) return true;
            return Player.Items.ItemCount(ItemRequired.id) > 0;
        }
        /// <summary>
        /// Собрать вещь
        /// Когда наступает смерть, вещь пропадает через секунду.
        /// Если после сбора эта вещь исчезает, то это будет подразумевать падение ее счетчика жизней до нуля.
        /// </summary>
        /// <param name="_forced">Показывает, можно ли не брать проплату. По умолчанию <![CDATA[false]]></param>
        /// <returns>Удачный ли сбор. Сбор может быть запрещен синглтоном через события.</returns>
        public virtual bool Collect(bool _forced = false)
        {
            if (CurrentAnimation != null) return false;

            var isItemRequired = !_forced && ItemRequired != null;
            // blocked?
            if (isItemRequired && !Player.Items.CanRemoveItem(ItemRequired.id, 1)) return false;

            // откладываем выдачу эффекта для того, чтобы уметь обрабатывать эффекты только в случае удачного клика по событию
            Player.Items.EffectDelayBegin();
            // All handlers must return true; one refusal cancels it and the held effects are given
            // at once.
            if (!OnCollect.Execute(this, _forced, Extensions.FuncMode.All, true))
            {// no collect for you!
                Mimenia.SDK.Player.Current.Items.EffectDelayExecute(Player.Items.EffectDelayEnd());
                return false;
            }
            var stack = Player.Items.EffectDelayEnd();

            // The tool is taken only after the handlers agree and only when not forced.
            if (isItemRequired) Player.Items.RemoveItem(ItemRequired.id, 1, null, StatisticTag.RAKE_USE_CAPACITY);

            CollectLivesChange();
            OnCollected.Execute(this);
            // With no lives left the entity is marked temporary before the animation.
            if (Lives <= 0) IsTemporary = true;

            // если была анимация, то выдаем предметы после анимации
            if (OnCollectAnimation != null)
            {
                var anim = OnCollectAnimation(this);
                if (anim != null)
                {
                    // Items are given after the animation; CurrentAnimation stays set until then
                    // and blocks new collects.
                    Player.StartCoroutine(CompleteCollection(anim, () => DoCollect(stack)));
                    return true;
                }
            }

            return DoCollect(stack);
        }

        private bool DoCollect(Mimenia.SDK.Items.PlayerItems.EffectStack _stack)
        {
            foreach (var item in _stack.Stack)
                item.Object = ViewGameObject;

            Player.Items.EffectDelayExecute(_stack);

            if (Lives <= 0 && ViewGameObject != null)
            {
                // The entity is removed first while the view shrinks and is destroyed 0.8 seconds
                // later, matching the tween length.
                Destroy(false, false);
                TweenScaleMulti.Begin(ViewGameObject, 0.8f, ViewObjectTransform.localScale, Vector3.one, Vector3.one * 1.1f, Vector3.zero);
                UnityEngine.Object.Destroy(ViewGameObject, 0.8f);
            }
            return true;
        }

        private IEnumerator CompleteCollection(IEnumerator _anim, Action _onComplete)
        {
            CurrentAnimation = Player.StartCoroutine(_anim);
            yield return CurrentAnimation;
            CurrentAnimation = null;
            _onComplete();
        }

        protected virtual void CollectLivesChange()
        {
            // Lives never go below zero, since the byte would wrap round to 255.
            if (Lives > 0) Lives--;
        }

        public override JsonObject Serialize()
        {
            var json = base.Serialize();
            json.Add("lv", Lives);
            return json;
        }

        public override void Deserialize(JsonObject _data)
        {
            base.Deserialize(_data);
            // Saves without a lives value start again at full lives.
            Lives = _data.Get("lv", LivesMax);
        }
    }
}
