using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A possible reward: its icon and count, the percent chance of getting it, and a mark for a
/// special reward.
/// </summary>
public class ItemChancePrefab : ItemPrefab
{
	[SerializeField]
	private Text chanceText;

	[SerializeField]
	private GameObject specialMark;

	/// <summary>
	/// _id is the item a click gives the hint for; -1 gives none.
	/// </summary>
	public void Init(Sprite _icon, int _count, int _chance, bool _special, int _id = -1)
	{
		myId = _id;
		image.sprite = _icon;
		countText.text = _count.ToString();
		chanceText.text = _chance + "%";
		if (specialMark != null)
			specialMark.SetActive(_special);
	}
}
