/*
 * Tutorial stage that plays a CinemaDirector cutscene and completes when it finishes. With IsAsset
 * the Target is treated as a prefab: a fresh copy is instantiated, played, and destroyed in End;
 * otherwise the scene's own Target is played and only stopped in End. A null sceneInstance is how
 * End tells the two cases apart.
 */
using CinemaDirector;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionPlayCutscene : TutorialAction
{
    public const string Name = "Cutscene/Play";
    public Cutscene Target;
    public bool IsAsset = false;
    private Cutscene sceneInstance;

    #region Tutorial action
    protected override void Begin()
    {
        if (IsAsset)
        {
            // The copy is placed at the origin before it plays.
            sceneInstance = (Cutscene) Instantiate(Target.gameObject).GetComponent<Cutscene>();
            sceneInstance.transform.localPosition = Vector3.zero;
            sceneInstance.CutsceneFinished += OnFinished;
            sceneInstance.Play();
        }
        else
        {
            sceneInstance = null;
            Target.CutsceneFinished += OnFinished;
            Target.Play();
        }
    }

    protected override void End()
    {
        if (sceneInstance == null)
        {
            Target.CutsceneFinished -= OnFinished;
            Target.Stop();
        }
        else
        {
            sceneInstance.CutsceneFinished -= OnFinished;
            sceneInstance.Stop();
            Destroy(sceneInstance.gameObject);
            sceneInstance = null;
        }
    }

    private void OnFinished(object _sender, CutsceneEventArgs _cutsceneEventArgs)
    {
        Complete();
    }
    #endregion
}
