/*
 * Redraws a factory's job queue: one running-job item plus up to four queue slots. Slots below the
 * purchased count open as empty; the rest show their purchase price. The queue is copied before
 * items are dequeued, so the job data itself is left untouched. nextSlot gives the first free
 * slot, which drag code enlarges as the drop target.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using UnityEngine.UI;
using Mimenia.SDK.Items;

public class TaskPanel : MonoBehaviour {

	[SerializeField]
	private TaskItem currentItem;
	[SerializeField]
	private TaskItem[] slots = new TaskItem[4];
	 
	public void Init (ComponentJobQueueData jobData) {

        gameObject.SetActive(true);

        int slotsCount = jobData.GetQueueSlots();
        // Purchased slot counts of 5 or more are shown as 4.
        if (slotsCount >= 5)
        {
            slotsCount = 4;
        }
        for (int i = 0; i < slots.Length; i++)
		{
			if (i < slotsCount) {
				slots [i].OpenSlot (true,0);
			} else { 
                // Locked slot i shows the price of buying slot number i + 1.
                slots [i].OpenSlot (false, jobData.SlotPrice(i+1));
			}
		}

        Queue<EntityJob> queue = jobData.GetJobs() != null ? new Queue<EntityJob>(jobData.GetJobs()) : null;
		if (queue != null && queue.Count > 0)
		{
			currentItem.InitCurrentJob(queue.Dequeue());
			foreach (TaskItem slot in slots)
			{
				if (queue.Count > 0)
				{
					slot.InitNextJobs(queue.Dequeue().ID);
				}
				else if (slot.open)
				{
					slot.Empty = true;
				}
				else
				{
					slot.Clear();
				}
			}
		}
		else
		{
			currentItem.Empty = true;
			foreach (TaskItem slot in slots)
			{
				if (slot.open)
				{
					slot.Empty = true;
				}
				else
				{
					slot.Clear();
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the current-job item if it is empty, otherwise the first open, empty queue slot, or
	/// null when all are full.
	/// </summary>
	public TaskItem nextSlot()
	{
		if (currentItem.Empty)
		{
		    return currentItem;
		}
		foreach (TaskItem slot in slots)
		{
			if (slot.Empty && slot.open)
			{
                return slot;
			}
		}
        return null;
    }
	
}
