/*
 * Moves foam sprites back and forth with a sine wave and fades them in and out. Because of
 * ExecuteInEditMode it runs in the editor too. Each frame the controller finds whether the wave is
 * rising or falling. Only visible foams are moved: a rising wave moves and stretches a foam more
 * strongly, a falling one pulls it back more gently. Foam records its start scale in Start, and
 * the controller uses it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FoamController : MonoBehaviour
{
public float amplitude = 1f;
public float speed = 1f;
public float offset;
public Foam[] myFoams;
private float currenMove;
private float prevMove;
private bool toCoast;
private Vector3 pos;

void UpdateWaves()
{
	prevMove = currenMove;
	// Ranges from -2·amplitude up to 0. With amplitude 1 the trough is -2 and the crest is 0.
	currenMove = amplitude*Mathf.Sin(Time.time*speed + offset) - amplitude;
	toCoast = prevMove <= currenMove;
	for (int i = 0; i < myFoams.Length; i++)
	{
		if (myFoams[i].sprite.isVisible)
		{
			if (toCoast)
			{
				myFoams[i].gameObject.transform.localPosition = new Vector3 (0, currenMove, 0);
				// At an amplitude-1 trough (-2) this gives scale x = start + 0.6 and y = 2.
				myFoams[i].gameObject.transform.localScale = new Vector3 (myFoams[i].Start_S_X - currenMove*0.3f, 1 - currenMove*0.5f, 1);
			}
			else
			{
				myFoams[i].gameObject.transform.localPosition = new Vector3 (0, currenMove*0.1f, 0);
				myFoams[i].gameObject.transform.localScale = new Vector3 (myFoams[i].gameObject.transform.localScale.x, 1 - currenMove, 1);
			}
			// Runs from 0 at the trough to 2·amplitude at the crest, and the Alpha setter caps it
			// at 0.6.
			myFoams[i].Alpha = amplitude*2 + currenMove;
		}
	}
}

void Update () {
	UpdateWaves();
}
}

public class Foam : MonoBehaviour
{
public SpriteRenderer sprite;
private float start_pos_y;
private float start_scale_y;
private float start_scale_x; 


void Start()
{
	sprite = GetComponent<SpriteRenderer>();
	start_pos_y = transform.localPosition.y;
	start_scale_y = transform.localScale.y;
	start_scale_x = transform.localScale.x;
}

/// <summary>
/// Also sets the colour to white, replacing any tint on the sprite.
/// </summary>
public float Alpha { set { if (value > 0.6f) value = 0.6f; sprite.color = new Color(1f, 1f, 1f, value);}}
public float Start_P_Y { get { return start_pos_y;}}
public float Start_S_Y { get { return start_scale_y;}}
public float Start_S_X { get { return start_scale_x;}}
}
