/*
 * Animates resource icons flying from a source object to a target. In Awake, the first instance
 * becomes the singleton and fills a pool of DropResource objects parented under this transform. An
 * object's activeSelf marks it as taken, and deactivating it returns it to the pool. DelayedDrop
 * spreads the spawning of dropCount icons over time. Each icon takes a pooled object and runs its
 * own DropAnimation coroutine. That coroutine moves the icon along a curved, spinning path to the
 * end position, deactivates it, and fires the target's animator trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    public class ResourceDropController : MonoBehaviour
    {
        public DropResource dropResourcePrefab;
        public DropText dropTextPrefab;
        /// <summary>
        /// Only the first Awake sets this. Later instances neither change it nor build a pool.
        /// </summary>
        public static ResourceDropController Instance { get; private set; }

        public AnimationCurve trajectoryCurve;  
        private List<DropResource> dropPool;

        /// <summary>
        /// This is the initial pool size. GetDropFromPool grows the pool past it when every entry
        /// is in use.
        /// </summary>
        private const byte MAX_DROP_COUNT = 50;
        /// <summary>
        /// Drops spawned per second: 50 drops take 2 seconds.
        /// </summary>
        private const byte DROP_SPEED = 25;
        /// <summary>
        /// Random sideways offset range, scaled by trajectoryCurve.
        /// </summary>
        private const float POSITION_DISPERSION = 50;
        /// <summary>
        /// Spin speed range in degrees per second; the sign sets the direction.
        /// </summary>
        private const float ROTATION_DISPERSION = 720;
        private const float DROP_ANIMATION_DURATION = 1.5f;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                dropPool = new List<DropResource>();

                for (int i = 0; i < MAX_DROP_COUNT; i++)
                    AddNewToPool(false);
            }
        }

        public void Drop(int itemId, int count, GameObject gameObject, IDropTarget dropTarget)
        {
        }

        private void AddNewToPool(bool setActive)
        {
            DropResource go = Instantiate(dropResourcePrefab);
            go.gameObject.SetActive(setActive);
            go.gameObject.transform.SetParent(transform, false);
            dropPool.Add(go);
        }

        private DropResource GetDropFromPool()
        {
            // A linear scan picks the first inactive entry. Reactivating it before returning stops
            // the next call from picking the same object.
            for (int i = 0; i < dropPool.Count; i++)
            {
                if (!dropPool[i].gameObject.activeSelf)
                {
                    dropPool[i].gameObject.SetActive(true);
                    return dropPool[i];
                }
            }

            // When all entries are busy, a new active object is appended, and it is the last item
            // returned.
            AddNewToPool(true);
            return dropPool[dropPool.Count - 1];
        }

        private void ShowDropText(int dropCount, GameObject go)
        {
            DropText dt = DropText.Instantiate(dropTextPrefab);
            // Layer 5 is Unity's built-in UI layer. UI sources get the text as a sibling; other
            // sources get it under this controller.
            dt.transform.SetParent(go.layer == 5 ? go.transform.parent : transform);
            dt.Initialize(Language.Format("+{0}", dropCount), go);
        }

        private IEnumerator DelayedDrop(int dropCount, GameObject go, Vector3 endPosition, Sprite sprite, IDropTarget targetSlider)
        {
            // The source position is captured once, so later movement of the source does not
            // change where drops start.
            Vector3 wordPosition = go.transform.position;
            bool isUIObject = go.layer == 5;

            float dropProgress = 0;
            // Example: 10 drops take 10/25 = 0.4 s.
            float duration = dropCount / (float)DROP_SPEED;
            int lastDropCount = 0;

            while (dropProgress <= 1f)
            {
                dropProgress += Time.deltaTime / duration;
                // This is the cumulative number due by now; only the difference from the last
                // frame is spawned. Example: dropCount 10 at progress 0.35 gives 3, so with
                // lastDropCount 1, two drops spawn. Mathf.Lerp clamps progress, so the final pass
                // reaches exactly dropCount.
                int needToDropTotalAtCurrent = (int)Mathf.Lerp(0, dropCount, dropProgress);

                for (int i = 0; i < needToDropTotalAtCurrent - lastDropCount; i++)
                {
                    // For non-UI sources, the world point is converted to screen space with the
                    // current main camera for each spawned drop.
                    Vector3 startPosition = isUIObject ? wordPosition : Camera.main.WorldToScreenPoint(wordPosition);
                    DropResource dr = GetDropFromPool();
                    dr.image.sprite = sprite;
                    dr.image.SetNativeSize();
                    StartCoroutine(DropAnimation(dr, startPosition, endPosition, targetSlider));
                }
                yield return new WaitForEndOfFrame();
                lastDropCount = needToDropTotalAtCurrent;
            }
        }

        private IEnumerator DropAnimation(DropResource drop, Vector3 startPos, Vector3 targetPos, IDropTarget dropTarget)
        {
            float progress = 0f;
            // Each drop gets one random amplitude. The curve shapes it over time, so the curve's
            // values at 0 and 1 decide whether the path starts and ends exactly on the points.
            float dispersMult = Random.Range(-POSITION_DISPERSION, POSITION_DISPERSION);
            float rotationDirection = Random.Range(-ROTATION_DISPERSION, ROTATION_DISPERSION);

            while (progress <= 1f)
            {
                progress += Time.deltaTime / DROP_ANIMATION_DURATION;

                float dispersion = trajectoryCurve.Evaluate(progress) * dispersMult;
                // The same offset is added to x and y, so the path bows along the diagonal.
                // Vector3.Lerp clamps progress beyond 1.
                drop.transform.position = Vector3.Lerp(startPos, targetPos, progress) + new Vector3(dispersion, dispersion, 0);
                drop.transform.Rotate(Vector3.forward, Time.deltaTime * rotationDirection);

                yield return new WaitForEndOfFrame();
            }

            // Deactivating hands the object back to the pool for GetDropFromPool.
            drop.gameObject.SetActive(false);
            // dropTarget must be non-null by this point.
            Animator targetAnimator = dropTarget.GetAnimator();

            if (targetAnimator != null)
                targetAnimator.SetTrigger(dropTarget.GetAnimatorDropTriggerName());
     
        }
    }
}
