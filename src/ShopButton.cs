/*
 * Switches one button between opening the shop and returning home, depending on whether the active
 * player is the current one. Awake registers the static Instance and subscribes Refresh to
 * active-player changes, and Start runs Refresh once for the initial state.
 */
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShopButton : MonoBehaviour {
    public static ShopButton Instance = null;

    public Button Button;
    public Image Image;
    public Sprite ShopIcon;
    public Sprite GoHomeIcon;

    void Awake() {
        Instance = this;
        // Subscribed here and removed in OnDestroy.
        Player.OnActiveChanged += Refresh;
    }

    void OnDestroy() {
        Player.OnActiveChanged -= Refresh;
    }

    void Start() {
        Refresh(Player.Current);
    }

    void Refresh(Player _player) {
        // Clearing first keeps repeated refreshes from stacking handlers.
        Button.onClick.RemoveAllListeners();

        if (Player.Active.IsCurrent()) {
            Image.sprite = ShopIcon;
            Button.onClick.AddListener(OpenShop);
        } else {
            Image.sprite = GoHomeIcon;
            Button.onClick.AddListener(Players.ReturnHome);
        }
    }

    static UnityAction akt;
    void OpenShop() {
        // Only a player at level 5 or above with the tutorial open is kept from opening the shop.
        if (Player.Current.level < 5 || !UITutorialInterface.IsOpen()) {
            ShopWindow.Show();
        }
    }

    void Reset() {
        Button = GetComponent<Button>();
    }
}
