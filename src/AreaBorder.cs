/*
 * Shows or hides a border object according to the unlock state of the areas listed in
 * Dependencies. Awake subscribes Check to each dependency's OnUnlocked and OnDestroy removes it,
 * so the border is re-evaluated on every toggle of those areas.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

[SelectionBase]
public class AreaBorder : MonoBehaviour
{
	public Area[] Dependencies = new Area[0];

	private void Awake()
	{
		if (Dependencies != null)
		{
			for (int i = Dependencies.Length - 1; i >= 0; i--)
			{
				if(Dependencies[i] != null)
				{
					Dependencies[i].OnUnlocked += Check;
				}
			}
		}
	}

	private void OnDestroy()
	{
		if (Dependencies != null)
		{
			for (int i = Dependencies.Length - 1; i >= 0; i--)
			{
				if(Dependencies[i] != null)
				{
					Dependencies[i].OnUnlocked -= Check;
				}
			}
		}
	}

	private void Check(bool _b)
	{
		Check();
	}
	
	private void Check()
	{
		// With a single dependency, the border is always shown unless that area's unlock type is
		// tool; in that case it is shown only while the area is unlocked.
		if (Dependencies.Length == 1)
		{
			if(AreaManager.instance.Areas[Dependencies[0].GetIndex].unlockType != AreaManager.AreaUnlockType.tool)
			{
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(Dependencies[0].Unlocked);
			}
			return;
		}

		// With several dependencies, the border appears when their Unlocked values disagree, for
		// example one unlocked and one locked. It also appears when the first dependency is locked
		// and not tool-unlocked. In other cases it is hidden.
		bool condition = false;
		bool? cond = null;
		for (int i = Dependencies.Length -1; i >= 0; i--)
		{
			if (AreaManager.instance.Areas[Dependencies[0].GetIndex].unlockType != AreaManager.AreaUnlockType.tool && !Dependencies[0].Unlocked)
			{
				condition = true;
				break;
			}
			
			if(!cond.HasValue)
			{
				cond = Dependencies[i].Unlocked;
			}
			else if(cond != Dependencies[i].Unlocked)
			{
				condition = true;
				break;
			}
		}

		gameObject.SetActive(condition);
		
	}
}
