/*
 * Tracks speed-up buttons and reports which entities the windows above each button target.
 * GetTargets walks the button's parent windows, which OnValidate collects, and returns the first
 * non-empty target array from an open window that implements ITargetedWindow. The GotTarget
 * overloads check whether any of the given entities, or the entities of the given component data,
 * appear among the targets of Current. OnDisable removes the button from Visible and raises
 * OnHide.
 */
using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class UISpeedUpButton : MonoBehaviour
{
	/// <summary>
	/// Entries are removed in OnDisable; Current reads the first entry.
	/// </summary>
	public static List<UISpeedUpButton> Visible = new List<UISpeedUpButton>(4);
	
	private static readonly EntityBase[] nullList = new EntityBase[0];

	public static UISpeedUpButton Current
	{
		get
		{
			return Visible.First();
		}
	}
	public static System.Action OnShow, OnHide;
	public WindowBase[] TargetWindows;
    [Range(0,16)]
    public byte Priority = 0;

    [JetBrains.Annotations.NotNull]
    public EntityBase[] GetTargets()
	{
		// Later entries in TargetWindows are checked first.
		for(int i = TargetWindows.Length-1; i >= 0; i--)
		{
			if(!TargetWindows[i].IsOpened)
				continue;

            ITargetedWindow tW = TargetWindows[i] as ITargetedWindow;

            if (tW == null)
                continue;

            EntityBase[] lst = tW.GetTargets();

            if (lst != null && lst.Length > 0)
                return lst;
		}

        // A shared empty array is returned instead of null, which keeps the NotNull contract.
        return nullList; //hide
    }

    public static bool GotTarget(params EntityBase[] _list)
    {
        if (Current == null)
            return false;

        EntityBase[] _currentTargets = Current.GetTargets();

        for (int i = _list.Length - 1; i >= 0; i--)
        {
            if (_currentTargets.Contains(_list[i]))
                return true;
        }

        return false;
    }

    public static bool GotTarget(params iComponentData[] _list)
    {
        if (Current == null)
            return false;

        EntityBase[] _currentTargets = Current.GetTargets();

        for (int i = _list.Length-1; i >= 0; i--)
		{
			if(_currentTargets.Contains(_list[i].Entity))
				return true;
		}

        return false;
    }

    void OnValidate()
    {
        // Parent windows are collected, inactive ones included, so the array follows the
        // hierarchy.
        TargetWindows = GetComponentsInParent<WindowBase>(true);
    }

    void OnDisable()
	{
		Visible.Remove(this);
        OnHide.Execute();
	}
}
