/*
 * Window that connects its delete-order and take-order buttons to their handlers in Awake, then
 * runs the base window's Awake.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIOrders : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button deleteOderButton;
    [SerializeField] private Button takeOderButton;

    protected override void Awake() 
    {
        deleteOderButton.onClick.AddListener(DeleteOder);
        takeOderButton.onClick.AddListener(TakeOder);

        base.Awake();
    }

    void DeleteOder()
    {

    }

    void TakeOder()
    {

    }

    void CloseButtonClick()
    {
		
    }

    void OnEnabled()
    {

    }

    void OnDisable()
    {

    }
}
