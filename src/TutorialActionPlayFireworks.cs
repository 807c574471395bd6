/*
 * Tutorial step that opens the festival fireworks and completes immediately.
 */
using UnityEngine;


public class TutorialActionPlayFireworks : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Visual/Fireworks";

    protected override void Begin()
    {
        FestivalFireworks.Instance.Open();
        Complete();
    }
}
