/*
 * Cycles the Image through Colors, switching every timer seconds and wrapping to the first, and
 * replays the Animation after random 5 to 29 second waits.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorChanger : MonoBehaviour
{
    public Color[] Colors;
    public int timer;
    float tm;
    public Image image;
    public Animation animation;
    int cno;
    float tm2;
    void Update()
    {
        tm -= Time.deltaTime;
        if (tm < 0)
        {
            tm = timer;
            if (++cno >= Colors.Length) cno = 0;
            image.color = Colors[cno];
        }
        tm2 -= Time.deltaTime;
        if (tm2 < 0) {
            tm2 = Random.Range(5, 30);
            animation.Play();
        }
    }
}
