/*
 * A window whose close and upgrade buttons are wired once in Awake, before base Awake runs. Close
 * calls Close, while UpgradeHotel and the show, hide and enable hooks have empty bodies.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIUpgradeHotelInterface : WindowBase
{
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button upgradeButton;

    protected override void Awake()
    {
        closeButton.onClick.AddListener(CloseWindow);
        upgradeButton.onClick.AddListener(UpgradeHotel);
        base.Awake();
    }

    void CloseWindow()
    {
        Close();
    }

    private void UpgradeHotel()
    {
    }

    void OnEnabled()
    {
    }

    private void OnDisable()
    {
    }

    public override void OnShow()
    {
    }

    public override void OnHide()
    {
    }
}
