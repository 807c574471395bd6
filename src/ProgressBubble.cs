/*
 * Bubble with a fill-amount progress image and an optional icon; a null sprite hides the icon, and
 * curPorgress reads or writes the fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBubble : Bubble {
	[SerializeField]
	Image icon;
	
	[SerializeField]
	Image progress;
	
	public void Set(float progress, Sprite icon) {
		this.progress.fillAmount = progress;

		if(icon == null)
			this.icon.enabled = false;
		else {
			this.icon.enabled = true;
			this.icon.sprite = icon;
		}
	}
	
	public float curPorgress {
		get { return progress.fillAmount; }
		set{ progress.fillAmount = value; }
	}
}
