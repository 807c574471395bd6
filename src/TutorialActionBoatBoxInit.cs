/*
 * Instant tutorial stage that calls the desk ship controller's BoatBoxInit and completes in the
 * same call.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionBoatBoxInit : TutorialAction
{
    public const string Name = "Ancient/InitBoxes";
    public const string Description = "Показать ящики";

    #region Tutorial action

    protected override void Begin()
    {
        DeskShipController.Instance.BoatBoxInit();
        Complete();
    }
	
    #endregion
}
