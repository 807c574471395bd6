/*
 * After WaitTime seconds, starts loading the named scene additively in the background with
 * priority 2, and lets it activate when loading finishes.
 */
using UnityEngine;
using System.Collections;

public class SceneAddLoader : MonoBehaviour
{
	public string SceneName = "main_additive";
    public float WaitTime = 1;
	
	IEnumerator Start()
	{
        yield return new WaitForSeconds(WaitTime);

		AsyncOperation loading = Application.LoadLevelAdditiveAsync(SceneName);
		loading.priority = 2;
		loading.allowSceneActivation = true;
	}
}
