/*
 * Draws one row of gifts for a joy level. The label shows the first reward's JoyRequired. Gifts
 * are rebuilt only when their count changes: active children are destroyed and new gifts are
 * created in order. The last gift gets the edge sprite and the first a flexible width, and an
 * empty flexible spacer goes after them. Every call tints all backgrounds by whether the player's
 * joy reaches the level and re-inits each gift.
 */
using System;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Localization;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIHotelRewards: MonoBehaviour
{
	public Sprite LineNormal;
	public Sprite LineEdge;
	public Text JoyLevel;
    [NonSerialized]
	public UIHotelGift[] Gifts;
	public UIHotelGift GiftPrefab;

	public Transform GiftGroup;

	public void Init(ZooRewards.Reward[] _rewards)
	{
		// First throws on an empty array, so each row needs at least one reward.
		int joyCount = _rewards.First().JoyRequired;

		if (JoyLevel != null)
		{
			JoyLevel.text = joyCount.ToString();
		}
        if (Gifts == null || Gifts.Length != _rewards.Length)
        {
            for (int i = GiftGroup.childCount - 1; i >= 0; i--)
            {
                var transform = GiftGroup.GetChild(i);
                // Inactive children such as a template are kept.
                if (transform.gameObject.activeSelf)
                {
                    Destroy(transform.gameObject);
                }
            }

            Gifts = new UIHotelGift[_rewards.Length];
            for (int i = 0; i < _rewards.Length; i++)
            {
                var gift = Instantiate(GiftPrefab.gameObject).GetComponent<UIHotelGift>();
                gift.gameObject.SetActive(true);
                gift.transform.SetParent(GiftGroup, false);
                if(i == 0)
                {
                    gift.GetComponent<LayoutElement>().flexibleWidth = 1;
                }
                Gifts[i] = gift;
                gift.Background.sprite = i < _rewards.Length - 1 ? LineNormal : LineEdge;
            }

            // The spacer is active, so the next rebuild destroys it along with the gifts.
            var endpoint = new GameObject().AddComponent<LayoutElement>();
            endpoint.flexibleWidth = 1;
            endpoint.transform.SetParent(GiftGroup, false);
        }

        // A warm yellow (1, 0.894, 0.451) when joy is at least the first reward's JoyRequired,
        // otherwise white.
        Color borderColor = ((int)Player.Current.Items.Joy.Count >= joyCount) ? new Color(1, 0.894F, 0.451F) : Color.white;
		for (int i = Gifts.Length - 1; i >= 0; i--)
		{
			Gifts[i].Background.color = borderColor;
			Gifts[i].Init(_rewards[i]);
		}

		
	}
}
