/*
 * Row in a list of orders or quests. It shows either an active fold, with name, rewards and a
 * ready check mark, or an inactive fold. Clicks report the row's index to the callback given to
 * Set. SetAnimation switches the highlight background and plays the row's animation.
 */
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.UI;

public class UIOrderItem : GUIItem
{
	public delegate void EventHandler();

	[SerializeField]
	private GameObject activeFold;

	[SerializeField]
	private GameObject inactiveFold;

	[SerializeField]
	private Text name;

	[SerializeField]
	private Button button;

	[SerializeField]
	private Text[] rewardLabels;

	[SerializeField]
	private Image[] rewardIcons;

	[SerializeField]
	private GameObject checkMark;

	[SerializeField]
	private GameObject bgDef;

	[SerializeField]
	private GameObject bgCurrent;

	private System.Action<int> onClick;

	private void Awake()
	{
		// The listener is added once and reads whatever callback Set stored last; a null callback
		// makes clicks do nothing.
		button.onClick.AddListener(() =>
		{
			if (onClick != null)
			{
				onClick(index);
			}
		});
	}

	public void Set(bool active, string name = "Quest", IList<QuestReward> rewards = null, System.Action<int> onClick = null, bool ready = false)
	{
		activeFold.SetActive(active);
		inactiveFold.SetActive(!active);
		// Set resets to the default background, so SetAnimation must be called after it to mark
		// the current row.
		bgDef.SetActive(true);
		bgCurrent.SetActive(false);
		if (active)
		{
			// this.name is the serialized label, distinct from the parameter of the same name.
			this.name.text = name;
			GUIManager.SetupRewardList(rewardLabels, rewardIcons, rewards);
			checkMark.SetActive(ready);
		}
		this.onClick = onClick;
	}

	public void SetAnimation(bool active)
	{
		var animation = GetComponentInChildren<Animation>();

		// Backgrounds switch before the Animation check, so rows without an animation still show
		// the highlight.
		bgDef.SetActive(!active);
		bgCurrent.SetActive(active);

		if (animation == null)
		{
			return;
		}

		if (active)
		{
			// Moving to the last sibling draws the highlighted row above its neighbours.
			transform.SetAsLastSibling();
			animation.Play("Play");
		}
		else
		{
			animation.Play("Stop");
		}
	}
}
