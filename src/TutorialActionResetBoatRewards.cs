/*
 * Instant tutorial stage that replaces the boat's bonus list with the configured Bonuses.
 */
using System.Collections.Generic;
using Mimenia.SDK.Items;
using static Mimenia.SDK.Player;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionResetBoatRewards : TutorialAction
{
    public const string Name = "Ancient/ResetBoatRewards";
    public const string Description = "Задать определенную награду для корабля";

    public List<Item> Bonuses = new List<Item>();

    #region Tutorial action

    protected override void Begin()
    {
        QuestManagerBoat    managerBoat   = Current.BoatQuests;
        // Clearing first means the list ends up holding exactly Bonuses, in their order; an empty
        // Bonuses leaves no bonus at all.
        managerBoat.BonusList.Clear();
        managerBoat.BonusList.AddRange(Bonuses);
        Complete();
    }


    #endregion
}
