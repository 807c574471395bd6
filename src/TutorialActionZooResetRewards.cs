/*
 * A tutorial step that calls ResetJoy on the current player's Zoo and then completes immediately.
 */
using System;
using UnityEngine;
using WhaleFinance;
using Mimenia;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using Random = System.Random;

public class TutorialActionZooResetRewards : TutorialAction {
    public const string Name = "Zoo/ResetJoy";
    protected override void Begin() {
        Player.Current.Zoo.ResetJoy();
        Complete();
    }
}
