/*
 * Keeps its owning Tutorial weak from the moment the registry starts it until this stage is
 * reached, then makes it strong again and completes. Both steps apply only when the direct Owner
 * is the Tutorial itself. Through Tutorial.IsWeak, the change back to strong raises the play count
 * by one.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionConditionsEnd : TutorialAction
{
    public const string Name = "Misc/ConditionsEnd";
    
    private void OnEnable()
    {
        Tutorials.OnBegin += this.OnBegin;
    }

    private void OnDisable()
    {
        Tutorials.OnBegin -= this.OnBegin;
    }

    private void OnBegin(Tutorial _tutorial, int _i)
    {
        if (ReferenceEquals(_tutorial, Owner))
        {
            _tutorial.IsWeak = true;
        }
    }
    
    protected override void Begin()
    {
        Tutorial tutorial = Owner as Tutorial;
        if (tutorial != null)
        {
            tutorial.IsWeak = false;
        }
        this.Complete();
    }
}
