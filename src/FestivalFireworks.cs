/*
 * Plays a timed fireworks display on this object. Open starts it only once five seconds have
 * passed since the level loaded, raising OnFireworksPlay first. The show reveals fireworks one by
 * one at 0.2-second intervals, waits five seconds, hides them one per frame and then deactivates
 * this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FestivalFireworks : MonoBehaviour
{
    public static System.Action OnFireworksPlay;

    public static FestivalFireworks Instance;
    public Transform[] fireworkPrefab;

    public int fireworkCount;
    public float timeDelay = 0.2f;
    List<GameObject> fireworks = new List<GameObject>();
    Vector2 fireworkTransform = new Vector2();

    public void Awake()
    {
        // The last object to wake becomes the shared Instance.
        Instance = this;
    }

    bool TryOpen()
    {
        return Time.timeSinceLevelLoad >= 5;
    }

    public void Open()
    {
        if (TryOpen())
        {
            OnFireworksPlay.Execute();
            gameObject.SetActive(true);
            StartCoroutine(FireworkShow());
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    Vector2 NewFireworkTransform()
    {
        // Integer Random.Range excludes its maximum, so x falls in -450..449 and y in -250..249
        // local units.
        fireworkTransform.x = Random.Range(-450, 450);
        fireworkTransform.y = Random.Range(-250, 250);
        return fireworkTransform;
    }

    public IEnumerator FireworkShow()
    {
        var sec = new WaitForSeconds(0.2f);
        // While the pool holds fewer than fireworkCount objects, this creates fireworkCount new
        // instances of random prefabs. Otherwise the pooled objects are reused at fresh positions.
        if(fireworks.Count < fireworkCount)
        {
            for (var i = 0; i < fireworkCount; i++)
            {
                var newItemObjectTransform = Instantiate(fireworkPrefab[Random.Range(0, fireworkPrefab.Length)]);
                newItemObjectTransform.SetParent(transform);
                newItemObjectTransform.localScale = Vector3.one;
                newItemObjectTransform.localPosition = NewFireworkTransform();
                newItemObjectTransform.gameObject.SetActive(true);
                fireworks.Add(newItemObjectTransform.gameObject);
                yield return sec;
            }
        }
        else
        {
            foreach (var firework in fireworks)
            {
                firework.transform.localPosition = NewFireworkTransform();
                firework.SetActive(true);
                yield return sec;
            }            
        }
        yield return new WaitForSeconds(5f);
        foreach (var firework in fireworks)
        {            
            firework.SetActive(false);
            yield return null;
        }
        
        Close();
    }
}
