/*
 * At Start, copies its Draggable setting onto the MapObject on the same GameObject, then removes
 * itself.
 */
using UnityEngine;

public class MapObjectSettings : MonoBehaviour
{
	private MapObject target;
	public bool Draggable = true;

	// - - - - - - - - - - - - - - - - - UNITY MESSAGES

	void Start()
	{
		target = GetComponent< MapObject >();
		
		if(target == null)
		{
			Debug.LogError("MapObject not found. Too bad");
			Destroy(this);
			return;
		}
		
		target.draggable = Draggable;
		Destroy (this);
	}
}
