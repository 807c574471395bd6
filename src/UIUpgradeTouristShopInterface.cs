/*
 * Window with a close button and four upgrade buttons for tourists, coins, experience and service
 * time. Awake wires each button to its own handler and then calls base.Awake, and the close
 * handler closes the window.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK;

public class UIUpgradeTouristShopInterface : WindowBase
{

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Button touristButton;

    [SerializeField]
    private Button coinsButton;

    [SerializeField]
    private Button expirienceButton;

    [SerializeField]
    private Button serviceTimeButton;

    protected override void Awake()
    {
        // Listeners are added once in Awake, so they last for the window's lifetime instead of
        // being reset on each show.
        closeButton.onClick.AddListener(CloseWindow);
        touristButton.onClick.AddListener(AddTourist);
        coinsButton.onClick.AddListener(AddCoins);
        expirienceButton.onClick.AddListener(AddExpirience);
        serviceTimeButton.onClick.AddListener(ReduceServiceTime);
        base.Awake();
    }

    private void CloseWindow()
    {
        Close();
    }

    private void AddTourist()
    {
    }

    private void AddCoins()
    {
    }

    private void AddExpirience()
    {
    }

    private void ReduceServiceTime()
    {
    }

    void OnEnabled()
    {
    }

    void OnDisable()
    {
    }

    public override void OnShow()
    {
    }

    public override void OnHide()
    {
    }
}
