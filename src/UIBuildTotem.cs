/*
 * Build-totem window whose close and build buttons are bound to their handler methods in Awake.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIBuildTotem : WindowBase
{
	//      Fields            ///
	[SerializeField]
	private Button closeButton;

	[SerializeField]
	private Button buildButton;


	//      Methods           ///
	//      Base              ///
	protected override void Awake()
	{
		// Bound once here rather than on each show, so the bindings last for the object's
		// lifetime.
		closeButton.onClick.AddListener(CloseButtonClick);
		buildButton.onClick.AddListener(BuildTotem);
		base.Awake();
	}

	void CloseButtonClick()
	{
	}

	void BuildTotem()
	{
	}


	void OnEnabled ()
	{ 
	}
	
	void OnDisable ()
	{
	}
}
