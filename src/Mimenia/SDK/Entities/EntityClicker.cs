/*
 * Lets the player click an entity only while it is active, passing each tap to ClickerManager. The
 * IsActive setter moves the entity between the PRODUCE and IDLE states, and OnStateChanged chooses
 * the animation and clickability for each state.
 */
using JsonObject = Prime31.JsonObject;

namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// Сборщик
    /// </summary>
    public class EntityClicker : EntityGarbage
    {
        public bool IsAvailable;                // готов к использованию
        private bool isActive = false;              // активен, крутится
        private ComponentMapObjectData map;         // данные о карте

        public bool IsActive
        {
            get { return isActive; }
            // Requires Init to have run first, since map is assigned there.
            set
            {
                isActive = value;
                map.FocusOnTap = !value;
                StateChange(value ? EntityState.PRODUCE : EntityState.IDLE);
            }
        }

        protected override void Init()
        {
            base.Init();
            map = GetData<ComponentMapObjectData>();
            map.OnSelectFirst += OnTap;
            IsAvailable = true;
        }

        /// <summary>
        /// Takes the tap only while active; if ClickerManager rejects the click, the entity stays
        /// active.
        /// </summary>
        private bool OnTap(bool _b)
        {
            if (IsActive)
            {
                if (ClickerManager.Instance.DoClick(this)) // мы сделали клик и надо, чтобы мы перестали быть активировнными
                {
                    IsActive = false;
                }
                return true;
            }
            return false;
        }

        protected override EntityState OnStateChanged(EntityState _newState)
        {
            if (_newState == EntityState.CLOSE || _newState == EntityState.IDLE)
            {
                // A change of state plays "idle"; a repeat of the same state plays "harvest". The
                // branch below uses "grow" and "ready" the same way.
                anims.SwitchToState(CurrentEntityState != _newState ? "idle" : "harvest");
                map.IsClickableSet(this, false, 0);
            }
            else
            {
                anims.SwitchToState(CurrentEntityState != _newState ? "grow" : "ready");
                map.IsClickableSet(this, true, 15);
            }
            return _newState;
        }

        /// <summary>
        /// Left empty so the base view-enable logic does not run.
        /// </summary>
        protected override void OnViewEnable() { }

        public override JsonObject Serialize()
        {
            return null;
        }
    }
}
