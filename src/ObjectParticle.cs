/*
 * Moves an object as a simple particle. Each frame, position advances by Speed and rotation by
 * AngleSpeed, then Gravity is added to Speed and Drag scales it per axis. Optional bounce at local
 * y 0 and an alpha fade are supported. After Life seconds it raises OnDestoyed and destroys
 * itself.
 */
using UnityEngine;
using System;
using Mimenia.SDK;

public class ObjectParticle : MonoBehaviour
{
    public float Life;
    public Vector3 AngleSpeed;
    public Vector3 Speed;
    public Vector3 Gravity;
    public Vector3 Drag = Vector3.one;

    public bool UseBounce = false; 
    public Vector3 BounceFriction = new Vector3(1f, 0.5f, 1f);
    public bool UseDisappearAnimation = true;

    SpriteRenderer[] Spr;
    Transform Trans;
    float Time;

    public event Action<ObjectParticle> OnDestoyed;

    void Awake()
    {
        Spr = GetComponentsInChildren<SpriteRenderer>();
        Trans = transform;
        
        hideFlags = HideFlags.HideInInspector;
    }

    void Update()
    {
        Trans.localPosition += Speed * UnityEngine.Time.deltaTime;
        Trans.Rotate(AngleSpeed * UnityEngine.Time.deltaTime);

        // Drag is applied per frame, not per second. A drag of 0.9 removes 10% of the speed each
        // frame, whatever the frame rate.
        Speed = Vector3.Scale(Speed + Gravity * UnityEngine.Time.deltaTime, Drag);

        if (UseBounce)
        {
            if (Trans.localPosition.y <= 0 && Speed.y < 0)
            {
                // On hitting y 0 while falling, speed is scaled by BounceFriction and y is
                // flipped. With the default (1, 0.5, 1), a y speed of -4 becomes +2.
                Trans.localPosition = Trans.localPosition.SetY(-0.01f);
                Speed = Vector3.Scale(Speed, BounceFriction);
                Speed = Speed.SetY(-Speed.y);
            }
        }

        if (UseDisappearAnimation)
            for (int i = Spr.Length - 1 ; i >= 0 ; i--)
                Spr[i].color = new Color(1, 1, 1, 4f - 4f * Time / Life);

        // Time is checked before it is advanced, so the object is destroyed on the first frame
        // after Time exceeds Life.
        if (Time > Life)
        {
            Extensions.Execute(OnDestoyed, this);
            Destroy(gameObject);
        }

        Time += UnityEngine.Time.deltaTime;
    }
}
