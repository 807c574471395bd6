using Mimenia.SDK.Quests;
using UnityEngine;

/// <summary>
/// One order box on the boat's deck: shows the first item the order asks for and plays its load
/// animation when loaded. A box without an order stays hidden.
/// </summary>
public class BoatBoxes : MonoBehaviour
{
	public SpriteRenderer Icon;
	public Animator Animator;
	public string LoadTrigger = "Load";

	private QuestInfo quest;

	public void Init(QuestInfo _quest)
	{
		quest = _quest;
		if (quest == null || quest.tasks.Count == 0)
		{
			Hide();
			return;
		}
		if (Icon != null)
		{
			Icon.sprite = quest.tasks[0].Data.icon;
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Load()
	{
		if (quest == null || quest.tasks.Count == 0)
		{
			return;
		}
		gameObject.SetActive(true);
		if (Animator != null)
		{
			Animator.SetTrigger(LoadTrigger);
		}
	}
}
