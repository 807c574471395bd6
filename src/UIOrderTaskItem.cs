/*
 * Requirement tile that adds an animated check mark to the clickable item tile when enough of the
 * item is held. Tiles tick one after another, staggered by index.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;

public class UIOrderTaskItem : ClickableItemPrefab
{
	[SerializeField]
	private TweenScale checkMarkScaleTweener;

	private void Awake()
	{
		checkMarkScaleTweener.duration = 0.4f;
		checkMarkScaleTweener.method = UITweener.Method.Linear;
	}

	public override void Init(int id, int need)
	{
		// The check mark shows when the held count meets the need, for example need 4 with 4 held.
		var have = Player.Current.Items.ItemCount(id);
		SetTickActive(need <= have);
		showHint = true;
		base.Init(id, need);
	}

	public void Set(int index, int id, int availableAmount, int requiredAmount, Sprite icon)
	{
		var transacted = availableAmount >= requiredAmount;
		myId = id;
		image.sprite = icon;
		// Shows available over required, for example "2/5" in the bad colour with no tick.
		countText.text = Language.Format("{0}/{1}", availableAmount, requiredAmount);
		countText.color = transacted ? goodColor : badColor;
		showHint = true;
		SetTickActive(transacted);
	}

	private void SetTickActive(bool good)
	{
		checkMarkScaleTweener.gameObject.SetActive(good);
		if (good)
		{
			// The delay grows by 0.1 s per index: index 0 waits 0.15 s and index 3 waits 0.45 s.
			checkMarkScaleTweener.delay = 0.15f + index * 0.1f;
			checkMarkScaleTweener.ResetToBeginning();
			checkMarkScaleTweener.PlayForward();
		}
	}
}
