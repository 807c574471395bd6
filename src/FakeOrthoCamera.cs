using UnityEngine;

//UNITY 5 BUGFIX: sometimes SortingOrder is applied to wrong camera. This script fixes it for ortographic camera
// Right camera (the one with this script attached) always will be processed ok

[ExecuteInEditMode]
public class FakeOrthoCamera : MonoBehaviour
{
	void Awake() {
		Camera cam = GetComponent<Camera>();
		
		if ( cam != null ) {
			cam.transparencySortMode = TransparencySortMode.Orthographic;
            cam.depthTextureMode = DepthTextureMode.None;
		}
		// Only this component is destroyed; the camera keeps the settings applied above during
		// play.
		if(Application.isPlaying) {
			// don't execute this script in game mode
			Destroy(this);
		}
	}
}
