/*
 * Sets the player's click count for the clicker group with ClickerID back to zero. With no
 * ClickerManager or no such group it does nothing, and it completes at once either way.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Restores clickers list to it's defaut state.
/// </summary>
public class TutorialActionClickerRestore : TutorialAction
{
    #region Constants

    public const string Name = "Misc/ResoreClickers";

    #endregion

    #region — Fields —

    public int
        ClickerID = -1;

    #endregion

    protected override void Begin()
    {
        if (ClickerManager.Instance == null)
        {
            Complete();
            return;
        }

        var group = ClickerManager.Instance.FindGroup<ClickerManager.ClickerGroup>(ClickerID);
        if (group != null) Player.Current.Clickers.SetClicks(group, 0);

        Complete();
    }
}
