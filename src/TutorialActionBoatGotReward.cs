/*
 * Tutorial stage that waits until a boat reward is collected. It completes at once when the boat
 * is available and no bonus is waiting; otherwise it listens for OnGotReward and unsubscribes
 * after the first one.
 */
using static Mimenia.SDK.Player;
using Mimenia.SDK.Tutorial;

public class TutorialActionBoatGotReward : TutorialAction
{
    public const string Name = "Ancient/BoatGotReward";
    public const string Description = "Дождаться сбора награды с кораблика";

    #region Tutorial action

    protected override void Begin()
    {
        if (Boat.instance.available && !Current.BoatQuests.HaveAvaliableBonus())
        {
            Complete();
            return;
        }
		
		Current.BoatQuests.OnGotReward += BoatQuestsOnOnGotReward;
    }

    private void BoatQuestsOnOnGotReward()
    {
        Complete();
        Current.BoatQuests.OnGotReward -= BoatQuestsOnOnGotReward;
    }


    #endregion
}
