/*
 * Fills one line with a task item's icon and count beside its reward item's icon and count, both
 * read from each item's Data and Count.
 */
using UnityEngine;
using Mimenia.SDK.Items;

public class UIShipRewardLine : MonoBehaviour
{
    public UnityEngine.UI.Image TaskImage;
    public UnityEngine.UI.Text TaskCountText;
    public UnityEngine.UI.Image RewardImage;
    public UnityEngine.UI.Text RewardCountText;

    public void Init(Item task, Item reward)
    {
        TaskImage.sprite = task.Data.icon;
        TaskCountText.text = task.Count.ToString();
        RewardImage.sprite = reward.Data.icon;
        RewardCountText.text = reward.Count.ToString();
    }
}
