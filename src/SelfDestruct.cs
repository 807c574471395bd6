/*
 * Destroys its own GameObject SecondsToDie seconds after Start.
 */
using UnityEngine;
using System.Collections;

public class SelfDestruct : MonoBehaviour 
{
	public float SecondsToDie = 1;
	
	IEnumerator Start () 
	{
		yield return new WaitForSeconds(SecondsToDie);
		GameObject.Destroy(gameObject);
	}
}
