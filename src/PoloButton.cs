/*
 * Button that, after base pointer-up handling, opens the UIRoulette window on release.
 */
using Mimenia.SDK.Extends;
using Mimenia.SDK.GUI;

public class PoloButton : EnhancedButton
{
    public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
		
		WindowBase.Open<UIRoulette>().Open();
    }
}
