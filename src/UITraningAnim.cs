/*
 * Tutorial window that activates one animator chosen by the enum given to PlayAnim. It keeps OK
 * disabled until an AnimationEventPasser event or a timed fallback fires. After that, OK closes
 * the window.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;

public class UITraningAnim : WindowBase
{
	public Button okButton;

	[SerializeField] private Animator okAnimator;

	[SerializeField]
	private TraningAnimation[] Animators_list;

	[SerializeField]
	private Text TitleText;

	public static UITraningAnim instance;

	private TraningAnimationEnum _currentState;

	/// <summary>
	/// Returns the Animation of the first entry whose State matches _currentState, or null if none
	/// does.
	/// </summary>
	private Animator currentAnimator
	{
		get
		{
			foreach( var item in Animators_list )
			{
				if( item.State.Equals( _currentState ) )
				{
					return item.Animation;
				}
			}
			return null;
		}
	}

	protected override void Awake()
	{
		instance = this;
		base.Awake();
	}

	public override void OnHide()
	{
		foreach( var _item in Animators_list )
		{
			_item.Animation.gameObject.SetActive( false );
		}
		// Drops the Close listener added in OnShow so repeated shows don't stack listeners.
		okButton.onClick.RemoveAllListeners();
		base.OnHide();
	}

	public override void OnShow()
	{
		okButton.onClick.AddListener( Close );
		okButton.enabled = false;
		okAnimator.Play( "off" );
		var _animator = currentAnimator;
		_animator.gameObject.SetActive( true );
		// A zero-duration crossfade jumps straight to the state named after the enum value.
		_animator.CrossFade( _currentState.ToString(), 0 );
		var _passer = _animator.GetComponent<AnimationEventPasser>();
		if( _passer != null )
		{
			_passer.OnAnimationEvent = ResetOkButton;
		}
		else
		{
			StartCoroutine( ResetOkButtonTimed( _animator ) );
		}
		base.OnShow();
	}

	private IEnumerator ResetOkButtonTimed( Animator _anim )
	{
		//стей, чтобы изменение состояния успело вступить в силу
		yield return null;
		// Unlocks 1.2 s before the clip ends; a 5 s clip unlocks after 3.8 s.
		yield return new WaitForSeconds( _anim.GetCurrentAnimatorStateInfo( 0 ).length - 1.2f );
		ResetOkButton();
	}

	private void ResetOkButton()
	{
		// Stops the "on" animation from restarting when more than one path unlocks the button.
		if( okButton.enabled )
		{
			return;
		}
		okButton.enabled = true;
		okAnimator.Play( "on", 0 );
	}

	public void PlayAnim( TraningAnimationEnum anim, bool _canSkip = false )
	{
		_currentState = anim;
		Open();
		if( _canSkip )
		{
			ResetOkButton();
		}
	}
}
