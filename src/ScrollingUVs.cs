/*
 * Scrolls the texture offset of one of the renderer's materials only while the object is visible,
 * advancing by uvAnimationRate per second at each frame's end.
 */
using UnityEngine;
using System.Collections;

public class ScrollingUVs: MonoBehaviour {
	public int materialIndex = 0;
	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
	public string textureName = "_MainTex";

	Vector2 uvOffset = Vector2.zero;

	new Renderer renderer;
	
	void Awake() {
		renderer = GetComponent<Renderer>();
	}

	void OnBecameVisible() {
		// Stopping first keeps a single loop if visibility is reported twice.
		StopCoroutine("UpdateRoutine");
		StartCoroutine("UpdateRoutine");
	}

	void OnBecameInvisible() {
		StopCoroutine("UpdateRoutine");
	}

	IEnumerator UpdateRoutine() {
		while (true) {
			yield return new WaitForEndOfFrame();
			uvOffset += ( uvAnimationRate * Time.deltaTime );
			// Wraps each axis once it passes 1 by subtracting 2, e.g. 1.05 becomes -0.95.
			if ( uvOffset.x > 1.0f ) uvOffset.x -= 2.0f;
			if ( uvOffset.y > 1.0f ) uvOffset.y -= 2.0f;
			renderer.materials[materialIndex].SetTextureOffset( textureName, uvOffset );
		}
	}
}
