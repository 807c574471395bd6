/*
 * Spawns a prefab beside the world object that the stage root's floating pointer targets, and
 * removes it when that element hides. Handles keeps one instance per root: Begin replaces the
 * previous one, or just clears it when Prefab is empty. It then hooks FloatingGUI.OnVisibility and
 * the root's stop event and completes at once. The hooks outlive Complete: CheckVisibility spawns
 * or moves the prefab, and OnRootStop unhooks and clears.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialActionArrowPrefab : TutorialAction
{
    public const string Name = "Misc/ArrowPrefab";

    [Tooltip("Если оставить пустым - отключает спавн префаба.")]
    public GameObject Prefab;

    /// <summary>
    /// Spawned prefab instance; destroyRoutine holds a pending delayed removal of it.
    /// </summary>
    private GameObject existing;
    private Coroutine destroyRoutine;

    private static Dictionary<ITutorialStageController, TutorialActionArrowPrefab> Handles = new Dictionary<ITutorialStageController, TutorialActionArrowPrefab>();

    protected override void Begin()
    {
        if (Prefab == null)
        {
            Clear(Root);
            Complete();
            return;
        }

        if (Handles.TryGetValue(Root, out TutorialActionArrowPrefab handle))
        {
            FloatingGUI.OnVisibility -= handle.CheckVisibility;
            Root.OnStopEvent -= handle.OnRootStop;
            Clear(handle);
            Handles.Remove(Root);
        }

        Root.OnStopEvent += OnRootStop;
        FloatingGUI.OnVisibility += CheckVisibility;
        Handles.Add(Root, this);

        Complete();
    }

    private void CheckVisibility(FloatingElement _floatingElement, bool _b)
    {
        // Visibility events from other roots' elements are ignored.
        if (FloatingGUI.FindOwner(_floatingElement) != Root) return;

        if (_b)
        {
            // Only a non-UI transform can host the prefab. A missing target, or one with a
            // Rigidbody, is treated like a hide.
            var element = _floatingElement.GetTarget(_transform => !(_transform is RectTransform));

            if (element == null || element.GetComponent<Rigidbody>())
            {
                if (existing && destroyRoutine == null)
                    destroyRoutine = StartCoroutine(DestroyTimeout());
                return;
            }

            // A re-show within the 0.1 second delay cancels the removal and reuses the same
            // instance.
            if (destroyRoutine != null)
            {
                StopCoroutine(destroyRoutine);
                destroyRoutine = null;
            }

            if (existing == null)
            {
                existing = Instantiate(Prefab);
                TweenScaleMulti.Begin(existing.gameObject, 0.75f, existing.transform.localScale, new[] { Vector3.one * 0.05f, Vector3.one * 1.1f, Vector3.one });
            }

            // The offset starts at (-0.1, 0, -0.1) and adds half the footprint in x and minus half
            // in z. A MapSize of (2, 1, 4) adds (1, 0, -2), placing the prefab at the element
            // position plus (0.9, 0, -2.1). Without a MapObject, the first child BoxCollider's
            // size is used instead.
            var offset = new Vector3(-0.1f, 0f, -0.1f);

            var mapObject = element.GetComponent<MapObject>();
            if (mapObject == null)
            {
                var b = element.GetComponentInChildren<BoxCollider>();
                if (b != null) offset += Vector3.Scale(b.size, new Vector3(0.5f, 0f, -0.5f));
            }
            else
            {
                offset += Vector3.Scale(mapObject.data.MapSize, new Vector3(0.5f, 0f, -0.5f));
            }

            existing.transform.position = element.position + offset;
        }
        else if (existing && destroyRoutine == null)
            destroyRoutine = StartCoroutine(DestroyTimeout());
    }

    private static void Clear(ITutorialStageController _root)
    {
        if (Handles.TryGetValue(_root, out TutorialActionArrowPrefab handle))
        {
            FloatingGUI.OnVisibility -= handle.CheckVisibility;
            _root.OnStopEvent -= handle.OnRootStop;
            Clear(handle);
            Handles.Remove(_root);
        }
    }

    private static void Clear(TutorialActionArrowPrefab _handle)
    {
        if (_handle && _handle.existing)
        {
            DestroyAnimated(_handle.existing);
            _handle.existing = null;
        }
    }

    private IEnumerator DestroyTimeout()
    {
        yield return new WaitForSeconds(0.1f);
        DestroyAnimated(existing);
        existing = null;
    }

    private static void DestroyAnimated(GameObject _obj)
    {
        if (_obj == null) return;
        // The shrink tween and Destroy share the 0.75 second duration, so the object disappears as
        // the tween ends.
        TweenScaleMulti.Begin(_obj, 0.75f, _obj.transform.localScale, new[] { Vector3.one, Vector3.one * 1.1f, Vector3.one * 0.05f });
        Destroy(_obj, 0.75f);
    }

    private void OnRootStop(ITutorialStageController _tutorialStageController)
    {
        Root.OnStopEvent -= OnRootStop;
        Clear(Root);
        FloatingGUI.OnVisibility -= CheckVisibility;
        Complete();
    }
}
