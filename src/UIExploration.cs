/*
 * Exploration window whose close and explore buttons are bound to their handler methods in Awake.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIExploration : WindowBase
{
	//      Fields            ///
	[SerializeField]
	private Button closeButton;

	[SerializeField]
	private Button exploreButton;


	//      Methods           ///
	//      Base              ///
	protected override void Awake()
	{
		// Bound once here rather than on each show, so the bindings last for the object's
		// lifetime.
		closeButton.onClick.AddListener(CloseButtonClick);
		exploreButton.onClick.AddListener(ExploreButtonClick);
		base.Awake();
	}

	void CloseButtonClick()
	{
	}


	void ExploreButtonClick()
	{
	}


	void OnEnabled ()
	{
		
	}
	
	void OnDisable ()
	{

	}
}
