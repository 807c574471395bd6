/*
 * A tutorial step that starts the two-hour tourist speed-up through TouristSpawner.SpeedUp and
 * then completes immediately.
 */
using System;
using UnityEngine;
using WhaleFinance;
using Mimenia;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using Random = System.Random;

public class TutorialActionSpawnTourists : Mimenia.SDK.Tutorial.TutorialAction {
    public const string Name = "Zoo/TouristSpeedup";

    protected override void Begin() {
        TouristSpawner.SpeedUp();
        Complete();
    }
}
