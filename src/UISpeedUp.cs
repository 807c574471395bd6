/*
 * Contains a speed-up window whose button calls an empty handler, and a marker component that
 * registers itself in the static Visible list while enabled. The static GotTarget queries ask
 * visible markers for the targets of their open parent windows that implement ITargetedWindow, so
 * other code can tell whether given entities are currently targeted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
public class UISpeedUp : WindowBase {
	[SerializeField]
	private Button speedUpButton;

	protected override void Awake(){
		speedUpButton.onClick.AddListener(SpeedUp);
		base.Awake();
	}
	void SpeedUp()
	{
		
	}
	void OnEnabled(){
		
	}
	void OnDisable(){
		
	}
}
public class UISpeedUpButton : MonoBehaviour{
    public static System.Action OnShow;
    public static System.Action OnHide;

    public Mimenia.SDK.GUI.WindowBase[] TargetWindows;
	/// <summary>
	/// Enabled instances in the order they were enabled; Current is the first one, or null when the
	/// list is empty.
	/// </summary>
	public static System.Collections.Generic.List<UISpeedUpButton> Visible = new System.Collections.Generic.List<UISpeedUpButton>(4);
    [Range(0, 16)]
    public byte Priority = 0;

    private Coroutine showRoutine;

    public static UISpeedUpButton Current
    {
        get { return Visible.First(null); }
    }
    
    
    private static readonly Mimenia.SDK.Entities.EntityBase[] nullList = new Mimenia.SDK.Entities.EntityBase[0];
    [JetBrains.Annotations.NotNull]
    public Mimenia.SDK.Entities.EntityBase[] GetTargets()
    {
        for (var i = TargetWindows.Length - 1; i >= 0; i--)
        {
            if (!TargetWindows[i].IsOpened) continue;
            var tgw = TargetWindows[i] as Mimenia.SDK.GUI.ITargetedWindow;
            if (tgw == null) continue;
            var target = tgw.GetTargets();
            if (target != null && target.Length > 0)
                return target;
        }
        return nullList;
    }

    public static bool GotTarget(params Mimenia.SDK.Entities.EntityBase[] _list)
    {
        if (Current == null) return false;
        var target = Current.GetTargets();
        for (var i = _list.Length - 1; i >= 0; i--)
        {
            if (target.Contains(_list[i])) return true;
        }
        return false;
    }

    public static bool GotTarget(params Mimenia.SDK.Entities.iComponentData[] _list)
    {
        // Unlike the entity overload, this checks every visible marker, not only Current; Current
        // only guards the empty case.
        if (Current == null) return false;
        foreach (var sub in Visible){
            var target = sub.GetTargets();
            for (var i = _list.Length - 1; i >= 0; i--)
            {
                if (target.Contains(_list[i].Entity)) return true;
            }
        }
        return false;
    }
		
    void OnValidate()
    {
        // Refreshes the list in the editor with every WindowBase in the parents, inactive ones
        // included.
        TargetWindows = GetComponentsInParent<Mimenia.SDK.GUI.WindowBase>(true);
    }

    void OnEnable()
    {
        Visible.Add(this);
        OnShow.Execute();
    }

    void OnDisable()
    {
        Visible.Remove(this);
        OnHide.Execute();
    }
}
