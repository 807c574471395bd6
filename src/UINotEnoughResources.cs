/*
 * Window that hooks its close and buy buttons to their handlers in Awake, before the base window's
 * Awake runs.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UINotEnoughResources : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button buyButton;
	
    protected override void Awake()
    {
        closeButton.onClick.AddListener(CloseButtonClick);
        buyButton.onClick.AddListener(BuyMissing);

        base.Awake();
    }

    void CloseButtonClick()
    {
		
    }

    void BuyMissing()
    {

    }

    void OnEnabled()
    {

    }

    void OnDisable()
    {

    }
}
