/*
 * Shows time left and speed-up price for a single production queue as an inline bar. Subscribe
 * hooks the queue's begin, update and finish events; JobBegin sets the bar's length, and JobUpdate
 * redraws time, slider and price. OnDisable unsubscribes.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIProgressbar : MonoBehaviour
{
    [SerializeField] private Text timeText = null;
    [SerializeField] private Text priceText = null;
    [SerializeField] private ExpSlider slider = null;
    private Mimenia.SDK.Entities.ComponentJobQueueData jobData;
    private int max = 60;

    public void SetMax(int _max)
    {
        max = _max;
    }

    public void SetProgress(int _seconds)
    {
        timeText.text = Clocks.SecToTime(_seconds);
        slider.value = (((float) (max - _seconds))/max);
    }

    /// <summary>
    /// Shows "0" when no queue is given, as after a job finishes.
    /// </summary>
    public void SetPrice(Mimenia.SDK.Entities.ComponentJobQueueData jobData = null)
    {
        this.priceText.text = jobData == null ? "0" : GamePricing.SpeedUpPrice(jobData.GetCurrentJob()).ToString();
    }

    public void Subscribe(Mimenia.SDK.Entities.ComponentJobQueueData _jobData)
    {
        Unsubscribe();

        jobData = _jobData;
        if (jobData == null)
            return;
        jobData.OnProduceUpdate += JobUpdate;
        jobData.OnProduceBegin += JobBegin;
        jobData.OnProduceFinish += JobFinish;
        JobBegin(jobData, jobData.GetCurrentJob());
    }

    public void Unsubscribe()
    {
        if (jobData == null)
            return;
        jobData.OnProduceUpdate -= JobUpdate;
        jobData.OnProduceBegin -= JobBegin;
        jobData.OnProduceFinish -= JobFinish;

        jobData = null;
    }


    private void JobFinish(Mimenia.SDK.Entities.ComponentJobQueueData _componentJobQueueData,
        Mimenia.SDK.Entities.EntityJob _entityJob)
    {
        SetProgress(0);
        SetPrice();
    }

    private void JobBegin(Mimenia.SDK.Entities.ComponentJobQueueData _componentJobQueueData,
        Mimenia.SDK.Entities.EntityJob _entityJob)
    {
        if (_entityJob == null)
            return;
        // Jobs with a negative ID use their own Length; others use the recipe time for this queue
        // of the item with that ID.
        SetMax(_entityJob.ID < 0
            ? _entityJob.Length
            : ItemDatabase.instance[_entityJob.ID].GetRecipe(_componentJobQueueData).Time);
        JobUpdate(_componentJobQueueData, _entityJob);
    }

    private void JobUpdate(Mimenia.SDK.Entities.ComponentJobQueueData _componentJobQueueData,
        Mimenia.SDK.Entities.EntityJob _entityJob)
    {
        SetProgress(_entityJob.Timer);
        SetPrice(_componentJobQueueData);
    }

    /// <summary>
    /// Performs the speed-up rather than only testing for it. Returns true with nothing done when
    /// unsubscribed, and false when there is no job or SpeedUp fails. On success it selects the
    /// next entity found for the current job's ID.
    /// </summary>
    public bool CanSpeedUp()
    {
        if (jobData == null)
            return true;
        if (!jobData.GotJob())
            return false;
        var entity = jobData.Entity;
        var next = entity.GetNextByCategory(true, jobData.GetCurrentJob().ID);
        if (!jobData.SpeedUp())
            return false;
        if (next != null)
            next.GetData<Mimenia.SDK.Entities.ComponentMapObjectData>().OnObjectSelect();
        return true;
    }

    private void OnDisable()
    {
        Unsubscribe();
    }
}
