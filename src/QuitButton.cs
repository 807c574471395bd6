/*
 * A button that opens the window assigned in window when clicked.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class QuitButton : Button
{
public GameObject window;

public override void OnPointerClick(PointerEventData eventData)
{
	// The base handler is not called, so the button's onClick listeners do not run on click.
	window.GetComponent<WindowBase>().Open();
}
}
