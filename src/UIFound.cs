/*
 * Window whose close and take-later buttons are bound to their handler methods in Awake.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIFound : WindowBase
{
	//      Fields            ///
	[SerializeField]
	private Button closeButton;

	[SerializeField]
	private Button takeLaterButton;


	//      Methods           ///
	//      Base              ///
	protected override void Awake()
	{
		// Bound once here rather than on each show, so the bindings last for the object's
		// lifetime.
		closeButton.onClick.AddListener(CloseButtonClick);
		takeLaterButton.onClick.AddListener(TakeLater);
		base.Awake();
	}

	void CloseButtonClick()
	{
	}

	void TakeLater()
	{
	}




	void OnEnabled ()
	{ 
	}
	
	void OnDisable ()
	{
	}
}
