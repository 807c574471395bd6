/*
 * Queues item gains for a popup window that shows one item icon at a time. Show adds an entry and
 * asks the main interface to call Open. The window closes after time seconds or on a click. Once
 * the animation finishes, the pending drop action sends the front entry to the HUD as particles,
 * removes it and shows the next one. This repeats until the queue is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemDropInterface : WindowBase, IPointerClickHandler
{
    /// <summary>
    /// Pending popups; the front entry is the one displayed. A second gain for an id already queued
    /// adds nothing.
    /// </summary>
    List<Item> queue = new List<Item>();

    [SerializeField] Image itemImage;

    public static ItemDropInterface instance;

    Action drop;

    public float time = 0.5f;
    
    public void Show(int id, int count, bool isNew = true) {
        if (isNew) {
            bool init = false;
            foreach (var item in queue) {
                if (item.id == id) {
                    init = true;
                    break;
                }
            }

            if (!init) queue.Add(new Item(id, count));
        }
        // Rebuilt on every Show and run from AnimatorFinish. It consumes the front entry and
        // recurses with isNew false, so the next entry is shown without being queued again.
        drop = () => {
            if (queue.Count == 0) return;

            int value = Player.Current.Items.ItemCount(queue[0].id);
            HUD.instance.SetupResourceParticles(queue[0].id, Vector3.zero, (int)queue[0].Count, value);
            queue.Remove(queue[0]);

            if (queue.Count >= 1) Show(queue[0].id, (int)queue[0].Count, false);
        };
        UIMainInterface.MainInterface.WaitCloseWindows(Open);
    }

    /// <summary>
    /// Does nothing on an empty queue, so a late callback cannot open a blank window.
    /// </summary>
    public void Open() {
        if (queue.Count > 0) {
            itemImage.sprite = queue[0].Data.icon;
            base.Open();
        }
    }

    public override void OnShow() {
        StartCoroutine(Wait());
    }

    public override void AnimatorFinish() {
        base.AnimatorFinish();
        drop.Execute();
    }

    protected override void Awake() {
        instance = this;
    }

    public void OnPointerClick(PointerEventData eventData) {
        Close();
    }

    public IEnumerator Wait() {
        yield return new WaitForSeconds(time);
        Close();
    }
}
