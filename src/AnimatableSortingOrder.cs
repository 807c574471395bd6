/*
 * Lets an animatable float drive the sorting order of a Renderer or SortingGroup on the same
 * object. Awake seeds the float from the current order. In play mode, OnEnable starts a loop for
 * each component present, and each loop writes the float back every 0.08 seconds.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;

[ExecuteInEditMode]
public class AnimatableSortingOrder : MonoBehaviour
{
	[Tooltip("Слой")]
	public float sortingLayer;
	private Renderer sr;
	private SortingGroup sg;

	private void Awake ()
	{
		this.sr = GetComponent<Renderer>();
		this.sg = GetComponent<SortingGroup>();
		if (this.sr != null)
		this.sortingLayer = this.sr.sortingOrder;
		if (this.sg != null)
		this.sortingLayer = this.sg.sortingOrder;
	}
	private void OnEnable ()
	{
		if (!Application.isPlaying) return;
		StopAllCoroutines ();
		if (sr != null)
		StartCoroutine (SpriteSorter ());
		if (sg != null)
		StartCoroutine (GroupSorter ());
	}

	IEnumerator SpriteSorter()
	{
		while (true) {
			// The cast truncates toward zero, so an animated 2.9 gives order 2 and -0.7 gives 0.
			int layer = (int)this.sortingLayer;
			this.sr.sortingOrder = layer;
			yield return waiter;
		}
	}
	IEnumerator GroupSorter()
	{
		while (true) {
			int layer = (int)this.sortingLayer;
			this.sg.sortingOrder = layer;
			yield return waiter;
		}

	}

	private static WaitForSeconds waiter = new WaitForSeconds(0.08f);
}
