/*
 * Declares a window whose members all have empty bodies, except Awake, which only forwards to
 * WindowBase. Calling the static Show does nothing.
 */
using Mimenia.SDK.Data;
using Mimenia.SDK.Gameplay;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Jobs;
using Mimenia.SDK.Origins.BaseConcreteImplementations;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Описание для класса UIToursistNeedService.cs
/// </summary>
public class UIToursistNeedService : WindowBase
{
    #region UNITY_INSPECTOR
    #endregion UNITY_INSPECTOR
    #region CONSTS
    #endregion CONSTS

    #region VARIABLES
    #endregion VARIABLES

    #region FUNCTIONS

    #region DEFAULT_FUNCTIONS
    protected override void Awake()
    {
        base.Awake();
    }
    private void OnEnabled()
    {
    }
    private void OnDisable()
    {
    }

    #endregion DEFAULT_FUNCTIONS
    #region FUNCTION_BASED_ON_INTERFACES
    /// <summary>
    /// OnShow and OnHide replace the base versions without calling them.
    /// </summary>
    public override void OnShow()
    {
    }
    public override void OnHide()
    {
    }
    #endregion FUNCTION_BASED_ON_INTERFACES
    #region OWN_FUNCTIONS
    /// <summary>
    /// Neither looks up nor opens a window instance.
    /// </summary>
    public static void Show()
    {
    }
    #endregion OWN_FUNCTIONS

    #region STATIC_FUNCTIONS 
    #endregion STATIC_FUNCTIONS 

    #region EVENT_HANDLERS 
    #endregion EVENT_HANDLERS 

    #region COROUTINES 
    #endregion COROUTINES 

    #endregion FUNCTIONS
}
