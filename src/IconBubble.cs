/*
 * Icon button bubble that shows one sprite through a SpriteRenderer or a UI Image, whichever is
 * assigned, and leaves clicks to the inherited onClick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;



public class IconBubble : BubbleButton {
	[SerializeField]
	SpriteRenderer icon;
	
	[SerializeField]
	Image iconGui;
	
	public Sprite GetSprite() {
		if(icon != null)
			return icon.sprite;
		if(iconGui != null)
			return iconGui.sprite;
		return null;
	}

	public void Set(Sprite _icon, System.Action _onConfirm) {
		if(icon != null)
			icon.sprite = _icon;
		if(iconGui != null)
			iconGui.sprite = _icon;
		onClick = _onConfirm;
	}
	
	
	public void Confirm() { OnTap(); }


	public override void SetRotation(float _angleDegrees) {
		var t = transform;
		// The bubble turns by minus the arc angle so it points outward along the arc, and the icon
		// turns back by the same angle so it stays level.
		var target = icon != null ? icon.transform : iconGui.transform;
		if(t != target) {
			t.localRotation = Quaternion.Euler(0, 0, -_angleDegrees);
			target.localRotation = Quaternion.Euler(0, 0, _angleDegrees);
		}
	}
}
