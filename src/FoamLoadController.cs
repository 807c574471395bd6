/*
 * Checks the current player each frame until loading finishes, then turns on the wave objects and
 * removes itself so the check stops.
 */
using UnityEngine;

public class FoamLoadController : MonoBehaviour 
{
	public GameObject[] waves;

	void Update()
	{
		if (Mimenia.SDK.Player.Current.Loaded) AfterLoad();
	}

	void AfterLoad()
	{
		for (int i = 0; i< waves.Length; i++)
		{
			waves[i].SetActive(true);
		}
		Destroy(this);
	}
}
