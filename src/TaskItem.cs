/*
 * One slot of a factory queue. It can show an "empty" label, the icon of a queued or running job,
 * or, when locked, a purchase button with a price. Its icon scales between 1 and 1.2 through a
 * tween, and the max flag keeps repeated Scale calls from replaying it.
 */
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using UnityEngine.UI;
using Mimenia.SDK.Items;

public class TaskItem : MonoBehaviour
{

    [SerializeField]
	private Text   emptyText;
	[SerializeField]
	private Text   buttonText;
	[SerializeField]
	private Image  image;
	[SerializeField]
	private Button speedUpButton;
	[SerializeField]
	private TweenScale iconScaleTweener;
    private bool max = false;
	public  bool open = true;
	private bool empty = true;
	public EntityJob CurrentJob
	{
		get;
		private set;
	}
    public void OpenSlot(bool active,int price = 0)
	{
		// A slot that is locked and has no price is hidden entirely. The purchase button appears
		// only when the slot is locked and has a price above 0.
		gameObject.SetActive(active || price > 0);
		open = active;
		if (speedUpButton != null)
		{
			speedUpButton.onClick.RemoveAllListeners();
			speedUpButton.transform.parent.gameObject.SetActive(!active && price>0);
			buttonText.text = price.ToString();

		}
		emptyText.gameObject.SetActive(active);
    }

    public bool Empty
	{
		get
		{
			return empty;
		}
		set
		{
			// Setting Empty always clears CurrentJob. InitCurrentJob therefore sets Empty before
			// it assigns the job.
			CurrentJob = null;
			empty      = value;
			emptyText.gameObject.SetActive(value);
			image.transform.parent.gameObject.SetActive(!value);
		}
	}
	public void Clear()
	{
		image.transform.parent.gameObject.SetActive(false);
	}
	public void InitCurrentJob(EntityJob currentJob)
	{
		Empty          = false;
		CurrentJob      = currentJob;
		image.sprite   = ItemDatabase.instance[currentJob.ID].icon;
		MinIcon();
	}
	
	public void InitNextJobs(int id)
	{
		Empty        = false;
		image.sprite = ItemDatabase.instance[id].icon;
		MinIcon();
	}

    void OnEnable()
    {
        ScaleTweenerSettings();
    }
    public void Scale(bool scale)
    {
     if (scale)
            MaximazeIcon();
        else
            MinIcon();
    }
	protected void MaximazeIcon()
    {
        // Only acts when the state changes, so the tween is not restarted every frame during a
        // drag.
        if (max) return;
            max = true;
        iconScaleTweener.PlayForward();
    }
	protected void MinIcon()
    {
        if (!max)
            return;
        max = false;
        iconScaleTweener.PlayReverse();
    }
    void ScaleTweenerSettings()
    {
        // The tween goes from 1 to 1.2 in 0.15 s with EaseInOut, and is reset and reversed so the
        // icon starts at normal size.
        max = false;
        iconScaleTweener.method = UITweener.Method.EaseInOut;
        iconScaleTweener.duration = 0.15f;
        iconScaleTweener.from = Vector3.one;
        iconScaleTweener.to = Vector3.one * 1.2f;
        iconScaleTweener.ResetToBeginning();
        iconScaleTweener.PlayReverse();
    }
}
