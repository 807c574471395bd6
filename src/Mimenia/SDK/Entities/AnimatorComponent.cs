/*
 * Animator component whose settings list animation states keyed by a byte index, and whose runtime
 * data drives the Animator found on the entity's view. The Animator is picked up when the view is
 * enabled and released when it is disabled, so every call does nothing while no view is shown. A
 * state change looks up the state by index and plays it by name.
 */
using System.Collections.Generic;
using Prime31;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	[ComponentUpdate(UpdateEvent.Noone)]
	public class ComponentAnimator : ComponentBase<ComponentAnimatorSettings, ComponentAnimatorData> {
		public override string NameShort() { return "ANIM"; }
		public override string NameFull() { return "Animator"; }
	}

	public class ComponentAnimatorData : ComponentDataBase<ComponentAnimator, ComponentAnimatorSettings>
	{
		private Animator animator;

		/// <summary>
		/// Length in seconds of the current state on layer 0, or 0 without an animator.
		/// </summary>
		public float AnimationLength
		{
			get
			{
				if (animator == null) { return 0f; }
				AnimatorStateInfo _info = animator.GetCurrentAnimatorStateInfo(0);
				return _info.length;
			}
		}
		
		/// <summary>
		/// Example: a 2 s state at normalizedTime 0.25 leaves 1.5 s. Looping states push
		/// normalizedTime past 1, and the result can then go negative.
		/// </summary>
		public float AnimationTimeLeft
		{
			get
			{
				if (animator == null) { return 0f; }
				AnimatorStateInfo _info = animator.GetCurrentAnimatorStateInfo(0);
				return _info.length * (1f - _info.normalizedTime);
			}
		}

		#region MonoMethods

		public override void OnViewEnable(EntityView _viewObject)
		{
			base.OnViewEnable(_viewObject);

			// Passing true includes inactive children, so an Animator on a disabled child is still
			// found.
			animator = _viewObject.GetComponentInChildren<Animator>(true);
		}
		
		public override void OnViewDisable()
		{
			base.OnViewDisable();

			animator = null;
		}
		
		public override void OnStateChanged(byte _stateIndex)
		{
			if (animator == null) { return; }
			// Null when no state has this index.
			AnimState? _state = Settings[_stateIndex];
			
			if (_state == null) { return; }

			SwitchToState(_state.Value.Name);
		}

		#endregion

		#region Functions

		public void SwitchToState(string _animName)
		{
			// Play needs a controller, so the call is skipped without one.
			if (animator == null || animator.runtimeAnimatorController == null) { return; }
			animator.Play(_animName);
		}

		/// <summary>
		/// Resets each named trigger.
		/// </summary>
		public void ResetTrigger(params string[] _trigger)
		{
			if (animator != null)
			{
				for (int i = _trigger.Length - 1; i >= 0; i--)
				{
					animator.ResetTrigger(_trigger[i]);
				}
			}
		}

		public void SetTrigger(string _trigger)
		{
			if (animator != null) { animator.SetTrigger(_trigger); }
		}

		public void SetTrigger(int _hash) { if (animator != null) { animator.SetTrigger(_hash); } }

		public void SetFloat(string _name, float _value)
		{
			if (animator != null) { animator.SetFloat(_name, _value); }
		}

		public void SetFloat(int _hash, float _value) { if (animator != null) { animator.SetFloat(_hash, _value); } }

		public void SetInteger(string _name, int _value)
		{
			if (animator != null) { animator.SetInteger(_name, _value); }
		}

		public void SetInteger(int _hash, int _value) { if (animator != null) { animator.SetInteger(_hash, _value); } }

		public void SetBool(string _name, bool _value)
		{
			if (animator != null) { animator.SetBool(_name, _value); }
		}

		public void SetBool(int _hash, bool _value) { if (animator != null) { animator.SetBool(_hash, _value); } }

		#endregion
	}

	public class ComponentAnimatorSettings : ComponentSettingsBase
	{
		[SettingCategoryGlobal]
		public List<AnimState> States = new List<AnimState>();


		/// <summary>
		/// Matches AnimState.Index rather than the list position; if several states share an index,
		/// the first in the list wins.
		/// </summary>
		public AnimState? this[byte _index]
		{
			get
			{
				int _indexInList = States.FindIndex(delegate(AnimState t)
				{
					return t.Index == _index;
				});

				if (_indexInList == -1)
				{
					return null;
				}
				else
				{
					return States[_indexInList];
				}
			}
		}
	}
}
