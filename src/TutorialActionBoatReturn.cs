/*
 * Tutorial stage that waits for the boat to come back. If the boat is already available it
 * completes at once; otherwise it completes on the first onReturn and unsubscribes.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionBoatReturn : TutorialAction
{
    public const string Name = "Ancient/WaitBoatReturn";
    public const string Description = "Дождаться возвращение кораблика";

    #region Tutorial action

    protected override void Begin()
    {
        if (Boat.instance.available)
        { 
			Complete();
            return;
        }
		
		Boat.instance.onReturn += InstanceOnOnReturn;
    }

    private void InstanceOnOnReturn()
    {
        Complete();
        Boat.instance.onReturn -= InstanceOnOnReturn;
    }
	
    #endregion
}
