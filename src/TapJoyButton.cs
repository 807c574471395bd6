/*
 * Button that, after base pointer-up handling, opens the Tapjoy offer wall through ShowOffers.
 */
using Mimenia.SDK.Extends;
using Mimenia.SDK.Plugins;

public class TapJoyButton : EnhancedButton
{
    public override void OnPointerUp (UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerUp (eventData);
        TapjoyMimenia.ShowOffers();
    }
}
