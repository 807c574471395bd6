/*
 * Scrolls a renderer's main texture by waveSpeed per second so its pattern appears to flow.
 */
using UnityEngine;

public class OceanLayer : MonoBehaviour 
{
	public Vector2 waveSpeed;
	private Material mat;
	
	void Start () 
	{
	    // Renderer.material gives this renderer its own material instance, so scrolling does not
	    // affect other objects.
	    mat = GetComponent<Renderer>().material;
	}
	
	void Update () 
	{
		Vector2 off = mat.mainTextureOffset;
		// The % 1 keeps offsets small. With a negative speed the values stay in (-1, 0].
		off.Set((off.x + waveSpeed.x*Time.deltaTime) % 1, (off.y + waveSpeed.y*Time.deltaTime) % 1);
		mat.mainTextureOffset = off;
	}
}
