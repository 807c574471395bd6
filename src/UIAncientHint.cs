/*
 * Popup opened from the ancient window's info button. It shows either an ancient to unlock (icon
 * and name) or a single bonus entry. A click, or any window closing while the popup is enabled,
 * plays "Hide", and AnimatorFinish then deactivates it.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIAncientHint : MonoBehaviour, IPointerClickHandler {
    public Animation Animation;
    public Image nextAncient;
    public Text ancientName;

    public GUIList BonusList;

    public void ShowAncient(EntityData data) {
        var sprite = data.icon;
        nextAncient.sprite = sprite;
        ancientName.text = data.name.CapitalLocalize();
        gameObject.SetActive(true);
        BonusList.Clear(0);
        nextAncient.transform.parent.gameObject.SetActive(true);
    }

    public void ShowBonusInfo(AncientBonus ancientBonus) {
        gameObject.SetActive(true);
        nextAncient.transform.parent.gameObject.SetActive(false);
        BonusList.Clear(0);
        ItemPrefab currentBonus = BonusList.getElement(0) as ItemPrefab;
        // A 100% chance shows the count, such as "+3"; any other chance shows a percentage, such
        // as "+25%".
        currentBonus.Init(ancientBonus.bonusItem.id
            ,ancientBonus.Chance == 100 ? "+" + ancientBonus.bonusItem.Count : "+" + ancientBonus.Chance + "%");
    }

    public void AnimatorFinish() {
        gameObject.SetActive(false);
    }

    public void OnPointerClick(PointerEventData eventData = null) {
        Animation.Play("Hide");
    }

    void OnEnable() {
        // It subscribes only while enabled, so a hidden hint ignores other windows closing.
        GUIElement<WindowBase>.OnClosed += UIAncientOnOnClosed;
    }

    void OnDisable() {
        GUIElement<WindowBase>.OnClosed -= UIAncientOnOnClosed;
    }

    void UIAncientOnOnClosed(WindowBase windowBase) {
        OnPointerClick();
    }
}
