/*
 * Floating text label kept in a static stack for reuse. Instantiate pops a pooled label or clones
 * the prefab when the stack is empty. Initialize shows the text at a random offset of up to 20
 * units around an anchor. Destroy hides the text and pushes the label back onto the stack instead
 * of destroying the object.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public class DropText : MonoBehaviour
    {
        [SerializeField]
        private Text dropText;

        private GameObject anchorGameObject;

        private Vector3 randomOffset;

        private const float RANDOM_OFFSET = 20f;
    
        private static Stack<DropText> dropTextPool;

        public static DropText Instantiate(DropText dropTextPrefab)
        {
            // Peek() == null uses Unity's equality, which is also true for destroyed objects, so
            // such entries are discarded.
            while (dropTextPool != null && dropTextPool.Count > 0 && dropTextPool.Peek() == null)
                dropTextPool.Pop();

            if (dropTextPool == null || dropTextPool.Count == 0)
                return UnityEngine.Object.Instantiate(dropTextPrefab);

            return dropTextPool.Pop();
        }

        public void Initialize(string text, GameObject go)
        {
            if (go != null)
            {
                dropText.text = text;
                dropText.gameObject.SetActive(true);
                anchorGameObject = go;
                randomOffset =
                    new Vector3(UnityEngine.Random.Range(-RANDOM_OFFSET, RANDOM_OFFSET),
                        UnityEngine.Random.Range(-RANDOM_OFFSET, RANDOM_OFFSET), 0);

                // An anchor on layer 5 gets a fixed local offset here. Any other anchor is
                // followed in LateUpdate by projecting its world position to screen space.
                if (anchorGameObject.layer == 5)
                {
                    transform.localPosition = randomOffset;
                }
            }
            else Destroy();
        }

        public void Destroy()
        {
            if (dropTextPool == null)
                dropTextPool = new Stack<DropText>();

            dropText.gameObject.SetActive(false);
            dropTextPool.Push(this);
        }

        private void LateUpdate()
        {
            if (anchorGameObject != null && anchorGameObject.layer != 5)
            {
                transform.position = randomOffset + Camera.main.WorldToScreenPoint(anchorGameObject.transform.position);
            }
        }
    }
}
