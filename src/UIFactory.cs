/*
 * Factory window whose close, speed-up and add-slot buttons are bound to their handler methods in
 * Awake.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIFactory : WindowBase
{
	//      Fields            ///
	[SerializeField]
	private Button closeButton;

	[SerializeField]
	private Button speedUpButton;

	[SerializeField]
	private Button addNewSlotButton;


	//      Methods           ///
	//      Base              ///
	protected override void Awake()
	{
		// All three listeners are attached once, before base.Awake runs, and they remain for the
		// object's lifetime.
		closeButton.onClick.AddListener(CloseButtonClick);
		speedUpButton.onClick.AddListener(SpeedUpButtonClick);
		addNewSlotButton.onClick.AddListener(AddNewSlotButtonClick);
		base.Awake();
	}

	void CloseButtonClick()
	{
	}


	void SpeedUpButtonClick()
	{
	}


	void AddNewSlotButtonClick()
	{
	}


	void OnEnabled ()
	{
		
	}
	
	void OnDisable ()
	{

	}
}
