/*
 * A window whose close button calls Close and whose other button writes a debug log, with empty
 * show and hide handlers.
 */
using UnityEngine;

using UnityEngine.UI;
using Mimenia.SDK.GUI;

public class SampleWindow : WindowBase
{
	[SerializeField]
	private Button closeButton;
	[SerializeField]
	private Button someButton;

	override protected void Awake ()
	{
		// Base setup runs first, before the listeners are attached.
		base.Awake ();
		closeButton.onClick.AddListener (Close);
		someButton.onClick.AddListener (ButtonClick);
	}
		
	private void ButtonClick()
	{
		Debug.Log ("Button click!");

	}
	public override void OnShow () {}

	public override void OnHide () {}
}
