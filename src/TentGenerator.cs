/*
 * Builds a box-shaped tent from sprites (sides, overlays, top, pegs, ribbons, balloons) around a
 * mesh interior, then plays its placement, idle and opening animations. Setting Size rounds the
 * footprint and calls Regenerate, which rebuilds the holder hierarchy and refills Parts, PartsTop,
 * PartsSide and RibbonParts; the coroutines later work on those lists and transforms. At runtime
 * the component listens to the ITent entity on its EntityView: a positive confirmation plays a
 * drop, and the final click plays the opening. The idle loop and the open/close coroutines
 * coordinate through waitAnimationFinished, and opening or closing ends by calling Build on the
 * owner and destroying this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Random = UnityEngine.Random;

using Candlelight;


public class TentGenerator: MonoBehaviour
{

    /// <summary>
    /// Contract for the entity behind this view: it raises the confirmation and final-click events
    /// and builds whatever replaces the tent.
    /// </summary>
    public interface ITent
    {

        event Action<Boolean> OnConfirm;

        event Action OnFinalClick;


        /// <summary>
        /// Called from animateOpen and animateClose after this object has been detached from its
        /// parent and the interior destroyed.
        /// </summary>
        void Build();
    }


    /// <summary>
    /// Lets a generated part run its own destruction when the tent opens; parts without it get an
    /// ObjectParticle instead.
    /// </summary>
    public interface ITentPart
    {

        void PlayDestroy(TentGenerator _owner);
    }


    #region Properties

    [Tooltip("Размер тента в клетках")]
    [SerializeField]
    [PropertyBackingField("Size")]
    private Vector3 size;
    public Vector3 Size {
                    get {
                return size;
            }
                    set {
                // X and Z are rounded up to whole cells and forced to at least 1, while Y is kept
                // as given; for example (2.3, 1.5, 0) becomes (3, 1.5, 1).
                value = new Vector3(Mathf.Max(Mathf.Ceil(value.x), 1), value.y, Mathf.Max(1, Mathf.Ceil(value.z)));

                size = value;
                // Every assignment rebuilds the whole tent, even when the value is unchanged.
                Regenerate();
            }
        }

    /// <summary>
    /// When true, Regenerate also adds far-side panels at Z = Size.z and X = Size.x, drawn with
    /// sorting order -1 behind the front panels.
    /// </summary>
    public Boolean GenerateBackSide;

    [Header("Tent")]

    public Sprite TentUp;

    public Sprite TentSideOverlay;

    public Sprite TentSide;

    public Sprite TentShadow;

    public GameObject ShadowBox;

    [Header("Pegs")]

    public Sprite MiddlePeg;

    public Sprite SidePeg;

    [Header("Ribbon")]

    public Sprite RibbonUp;

    public Sprite RibbonSide;

    public Sprite RibbonMain;

    public GameObject BalloonsPrfab;

    [Header("Misc")]

    public SpriteRenderer Shine;

    public SpriteRenderer ShinePart;

    public SpriteRenderer BoomEffect;

    public ParticleSystem DustEffect;

    /// <summary>
    /// Only toggles the inspector visibility of the generated-object fields below through
    /// ConditionVisible.
    /// </summary>
    [SerializeField]
    private Boolean ShowInternalFields;


    /// <summary>
    /// Before Regenerate finishes this is the rotated "holder"; afterwards it is the billboarded
    /// "BBoard" wrapper that contains the holder.
    /// </summary>
    [SerializeField]
    [ConditionVisible("ShowInternalFields", "true")]
    private Transform Trans;

    /// <summary>
    /// The rotated holder that carries all generated parts; every drop, squash and hop animation
    /// moves or scales this transform.
    /// </summary>
    [SerializeField]
    [ConditionVisible("ShowInternalFields", "true")]
    private Transform Trans3D;

    [SerializeField]
    [ConditionVisible("ShowInternalFields", "true")]
    private Transform Insides;

    /// <summary>
    /// Every transform created through MakePart, including sides, top, pegs, ribbons and balloons;
    /// animateOpen flings each of them away.
    /// </summary>
    [SerializeField]
    [ConditionVisible("ShowInternalFields", "true")]
    private List<Transform> Parts;

    [SerializeField]
    [ConditionVisible("ShowInternalFields", "true")]
    private List<Transform> PartsTop;

    [SerializeField]
    [ConditionVisible("ShowInternalFields", "true")]
    private List<Transform> PartsSide;


    /// <summary>
    /// Ribbon and balloon renderers collected by Regenerate; they are shown, faded and thrown off
    /// as one group.
    /// </summary>
    [SerializeField]
    [ConditionVisible("ShowInternalFields", "true")]
    private SpriteRenderer[] RibbonParts;

    public Boolean RibbonVisible {
                    // A null array means nothing has been generated yet, so the setter does
                    // nothing.
                    set {
               
                if (RibbonParts == null) {
                    return;
                }
               
                foreach (var rparts in RibbonParts) {

                    rparts.gameObject.SetActive(value);
                }

                // The coroutines are started by name because StopCoroutine with a string only
                // stops coroutines that were started with the same string.
                if (gameObject.activeSelf && Application.isPlaying) {

                    if (value) {
                        StartCoroutine("animateRibbon");
                        StartCoroutine("animateIdle");
                    } else {
                        StopCoroutine("animateRibbon");
                        StopCoroutine("animateIdle");
                    }
                }
            }
        }



    /// <summary>
    /// Resolved in OnEnable; it stays null when the object has no EntityView or its entity is not
    /// an ITent.
    /// </summary>
    private ITent owner;

    /// <summary>
    /// Scales the width and depth of each side panel; the offset that centres a panel still uses
    /// the unscaled size.
    /// </summary>
    public Single sideScale = 1f;

    /// <summary>
    /// Set once by AnimateOpen or AnimateClose so a second call cannot start a parallel sequence;
    /// it is never cleared because both sequences destroy the object.
    /// </summary>
    private Boolean isAnimated;

    #endregion


    private void OnEnable()
    {
        var entityView = GetComponent<EntityView>();
        if (entityView == null) {
            return;
        }

        // The subscriptions made here are removed in OnDisable, so toggling the object does not
        // stack duplicate handlers.
        owner = entityView.Entity as ITent;
        if (owner == null) {
            return;
        }
        owner.OnConfirm += OnConfirm;
        owner.OnFinalClick += AnimateOpen;
    }


    private void OnDisable()
    {
        if (owner != null) {

            owner.OnConfirm -= OnConfirm;
            owner.OnFinalClick -= AnimateOpen;
        }
    }


    private void OnConfirm(Boolean _b)
    {
        // A false confirmation is ignored and plays no animation.
        if (_b) {

            StartCoroutine(animatePut());
        }
    }


    private IEnumerator animatePut()
    {
        var init = Trans3D.localPosition;
        var time = 0f;

        while (time < 1f) {

            // Offset is (0.8 - ((time - 0.38) * 1.497)^3) * 0.5: about 0.49 at time 0 and about 0
            // at time 1, so the tent falls back onto its start position.
            Trans3D.localPosition = init + Vector3.up * (0.8f - Mathf.Pow((-0.38f + time) * 1.497f, 3)) * 0.5f;
            // The factor 3 makes the drop last about a third of a second.
            time += Time.deltaTime * 3f;

            yield return null;
        }

        DustEffect.Play();
        GameCamera.SetCameraShake(1000, true, 0.3f);

        // The start position and scale are restored exactly because the loop can stop at a time a
        // little past 1.
        Trans3D.localPosition = init;
        Trans3D.localScale = Vector3.one;

        TweenScaleMulti.Begin(
            Trans3D.gameObject,
            0.5f,
            Vector3.one,
            new Vector3(1.3f, 0.6f, 1.3f),
            new Vector3(0.9f, 1.2f, 0.9f),
            Vector3.one
        );
    }


    /// <summary>
    /// False while an idle action is playing; animateOpen and animateClose wait for true so they do
    /// not stop the idle coroutine partway through a move.
    /// </summary>
    private Boolean waitAnimationFinished = true;

    private IEnumerator animateRibbon()
    {
        var time = 0f;

        while (time < 1f) {


            var clr = Color.white;
            // Alpha follows elapsed time, so the ribbons fade in over about one second and are
            // then set fully opaque.
            clr.a = time;

            foreach (var rparts in RibbonParts) {
                rparts.color = clr;
            }
            time += Time.deltaTime;
            yield return null;
        }

        foreach (var rparts in RibbonParts) {
            rparts.color = Color.white;
        }
    }

    private IEnumerator animateIdle()
    {
        // Position drifts in case 0 are measured from this starting point, so repeated drifts stay
        // within 0.1 of it instead of wandering.
        var posMid = Trans3D.localPosition;

        while (true) {

            waitAnimationFinished = false;
            Int32 actionType = UnityEngine.Random.Range(1, 3);
            switch (actionType) {
            case 0: {

                    var posCurrent = Trans3D.localPosition;

                    var time = 0f;
                    TweenScaleMulti.Begin(
                        Trans3D.gameObject,
                        1f,
                        Vector3.one,
                        Vector3.one,
                        new Vector3(1.03f, 0.99f, 1.03f),
                        Vector3.one
                    );


                    // Picks a random target within 0.1 of the starting point on the X and Z axes.
                    var posTarget = posMid + Vector3.one.RandomXZ(-0.1f, 0.1f);

                    while (time <= 1f) {
                        Trans3D.localPosition = Vector3.Lerp(posCurrent, posTarget, time);
                        time += Time.deltaTime;
                        yield return null;
                    }
                }
                break;
            case 1: {
                    // Starts a one-second squash-and-stretch without waiting for it; the wait of 2
                    // to 4 seconds that follows covers it.
                    TweenScaleMulti.Begin(
                        Trans3D.gameObject,
                        1f,
                        Vector3.one,
                        Vector3.one,
                        new Vector3(0.98f, 1.1f, 0.98f),
                        new Vector3(0.97f, 1.12f, 0.97f),
                        new Vector3(1.02f, 0.93f, 1.02f),
                        Vector3.one
                        );
                }
                break;
            case 2: {
                    // Case 2 is a hop: a short squash, a jump and a landing squash, with each
                    // tween polled through its enabled flag before the next step starts.
                    var twn = TweenScaleMulti.Begin(
                        Trans3D.gameObject,
                        0.15f,
                        Vector3.one,
                        Vector3.one,
                        new Vector3(1.05f, 0.95f, 1.05f)
                    );


                    while (twn.enabled) {
                        yield return null;
                    }

                    TweenScaleMulti.Begin(
                        Trans3D.gameObject,
                        0.3f,
                        Vector3.one,
                        new Vector3(1.05f, 0.95f, 1.05f),
                        new Vector3(0.9f, 1.15f, 0.9f),
                        new Vector3(0.95f, 1.1f, 0.95f)
                    );

                    var time = 0f;

                    var pos = Trans3D.localPosition;

                    while (time <= 1f) {

                        // A half sine lifts the tent by at most 0.8 at time 0.5; at 1.5 units per
                        // second the hop lasts about two thirds of a second.
                        Trans3D.localPosition = pos + Vector3.up * Mathf.Sin(time * Mathf.PI) * 0.8f;
                        time += Time.deltaTime * 1.5f;

                        yield return null;
                    }
                    Trans3D.localPosition = pos;

                    twn = TweenScaleMulti.Begin(
                        Trans3D.gameObject,
                        0.6f,
                        Vector3.one,
                        new Vector3(1.05f, 0.95f, 1.05f),
                        new Vector3(1.09f, 0.88f, 1.09f),
                        new Vector3(0.98f, 1.05f, 0.98f),
                        Vector3.one
                    );

                    while (twn.enabled) {
                        yield return null;
                    }
                }
                break;
            }
            // The flag is true only during the pause between actions, and that is the only point
            // where open or close stop this loop.
            waitAnimationFinished = true;

            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));
        }
    }


    /// <summary>
    /// Spread in degrees of the sub-shine fan in animateOpen; random is the jitter added to each
    /// angle and is also reused as the shine's rotation speed in degrees per second.
    /// </summary>
    private const Single range = 100;
    private const Single random = 30;

    private void AnimateOpen()
    {
        if (isAnimated) {
            return;
        }

        isAnimated = true;
        StartCoroutine(animateOpen());
    }


    private void AnimateClose()
    {
        if (isAnimated) {
            return;
        }

        isAnimated = true;
        StartCoroutine(animateClose());
    }


    private IEnumerator animateOpen()
    {
        // Waits for the idle loop to reach its pause so the tent is not left mid-hop or
        // mid-squash.
        while (!waitAnimationFinished) {
            yield return null;
        }

        StopCoroutine("animateIdle");

        var shineTrans = Shine.transform;
        // Reading .material gives this renderer its own material instance, so the colour fade
        // below does not change the shared asset.
        var inMat = Insides.GetComponent<MeshRenderer>().material;

        var subshines = new SpriteRenderer[3];
        var angles = new List<Single>(subshines.Length);
        for (var i = subshines.Length - 1; i >= 0; i--) {
            // With 3 sub-shines the base angles are 50, 0 and -50 degrees, each shifted by a
            // random amount between -30 and 30.
            angles.Add(-range * 0.5f + i * (range / (subshines.Length - 1)) + Random.Range(-random, random));
        }

        for (var i = subshines.Length - 1; i >= 0; i--) {
            var subshine = Instantiate(ShinePart.gameObject).GetComponent<SpriteRenderer>();
            subshine.transform.SetParent(transform, false);
            subshine.transform.localPosition = Vector3.zero;
            Billboard.ApplyBillboardRotation(subshine.transform, GameCamera.instance.camera, false, false, true);

            // Each sub-shine takes a random remaining angle and removes it, so every angle is used
            // once in shuffled order.
            var idx = Random.Range(0, angles.Count);
            subshine.transform.Rotate(0, 0, angles[idx]);
            angles.RemoveAt(idx);

            subshine.color = Color.black;
            subshine.gameObject.SetActive(true);
            subshines[i] = subshine;
        }
        
        var clrSource = inMat.color;
        var time = 0f;
        while (time <= 1f) {
            // The exponent 0.2 makes the swell front-loaded: at time 0.03 the tent is already
            // about halfway to its full 1.2 by 1.4 by 1.2 scale.
            Trans3D.localScale = Vector3.one + new Vector3(0.2f, 0.4f, 0.2f) * Mathf.Pow(time, 0.2f);
            inMat.color = Color.Lerp(clrSource, Color.white, time);

            for (var i = subshines.Length - 1; i >= 0; i--) {
                // The sub-shines are staggered: shine i ramps up while time goes from i/4 to
                // (i+1)/4. At time 0.5, shine 0 has t = 2, which becomes 1 + 0.1 = 1.1, shine 1
                // has t = 1 and shine 2 has t = 0.
                var t = time * (subshines.Length + 1f) - i;
                t = Mathf.Min(1f, t) + (Mathf.Max(t, 1f) - 1f) * 0.1f;
                subshines[i].color = Color.Lerp(Color.black, Color.white, t);
                // Width grows as 2t while height falls from 15 at t = 0 to 3 at t = 1, so each ray
                // starts tall and thin and ends short and wide.
                subshines[i].transform.localScale = new Vector3(2f * t, 3f / (Mathf.Min(1, t) * 0.8f + 0.2f), 1f);
            }

            time += Time.deltaTime * 1f;
            yield return null;
        }
        for (var i = subshines.Length - 1; i >= 0; i--) {
            Destroy(subshines[i].gameObject);
        }

        // Resets the wrapper scale before the parts are detached so their world size does not pick
        // up any leftover scaling.
        Trans.localScale = Vector3.one;
        foreach (var part in Parts) {
            // Parts are detached and keep their world position so they can fly independently after
            // the tent object is destroyed.
            part.SetParent(null, true);
            foreach (var renderer in part.GetComponentsInChildren<Renderer>()) {
                renderer.sortingOrder = 0;
            }
            foreach (var renderer in part.GetComponentsInChildren<UnityEngine.Rendering.SortingGroup>()) {
                renderer.sortingOrder = 0;
            }
            var partBuilder = part.GetComponent<ITentPart>();
            if (partBuilder != null) {
                partBuilder.PlayDestroy(this);
            
            } else {

                var p = part.gameObject.AddComponent<ObjectParticle>();
                p.Life = UnityEngine.Random.Range(1.3f, 2f);
                p.AngleSpeed = Vector3.one.RandomXYZ(-270f, 270f);
                // Launch velocity is 4 times the offset from the tent centre plus 9 upward, so
                // outer parts scatter faster; gravity of 10 pulls them back down.
                p.Speed = 4 * (part.position - Trans.position) + Vector3.up * 9;
                p.Gravity = Vector3.down * 10;
            }
        }
        GameCamera.SetCameraShake(3000, true, 0.1f);

        // Detaching keeps this object alive after the parent's Build, which can replace the map
        // object.
        transform.SetParent(null, true);

        owner.Build();

        Destroy(Insides.gameObject);

        

        var boomTrans = BoomEffect.transform;
        BoomEffect.gameObject.SetActive(true);
        Shine.gameObject.SetActive(true);
        DustEffect.Play();
        // The explosion phase runs time from 1 to pi, about 2.14 seconds.
        time = 1f;
        while (time <= Mathf.PI) {
            // Scale is log2(sqrt(time - 1) + 1) * 10: 0 at time 1, 10 at time 2 and about 13 at
            // time pi.
            boomTrans.localScale = Vector3.one * Mathf.Log(Mathf.Sqrt(time - 1) + 1, 2) * 10;
            // Alpha starts at 2 and drops to 0 at time 2.
            BoomEffect.color = new Color(1f, 1f, 1f, 2 - (time - 1) * 2);

            // sin(time) * 4 starts at about 3.4, peaks at 4 at pi/2 and shrinks to 0 at pi.
            shineTrans.localScale = Vector3.one * Mathf.Sin(time) * 4;
            shineTrans.Rotate(new Vector3(0, 0, Time.deltaTime * random), Space.Self);

            time += Time.deltaTime;
            yield return null;
        }
        // The object is destroyed only after the dust particles finish so the effect is not cut
        // off.
        while (DustEffect.isPlaying) {
            yield return null;
        }

        Destroy(gameObject);
    }


    private IEnumerator animateClose()
    {
        var ent = owner as Mimenia.SDK.Entities.EntityBase;
        if (ent != null) {

            // Makes the map object unclickable and clears the selection before the animation
            // starts so the tent cannot be clicked again while closing.
            ent.GetData<Mimenia.SDK.Entities.ComponentMapObjectData>().mapObject.isClickable = false;
        }
        Map.instance.DeselectCurrentMapObject();

        while (!waitAnimationFinished) {
            yield return null;
        }

        StopCoroutine("animateIdle");

        // As in animateOpen, this uses the renderer's own material instance for the fade to white.
        var inMat = Insides.GetComponent<MeshRenderer>().material;

        TweenScaleMulti.Begin(
            Trans3D.gameObject,
            1f,
            Vector3.one,
            Vector3.one,
            new Vector3(1.05f, 0.85f, 1.05f)
        );

        var clrSource = inMat.color;
        var time = 0f;
        while (time < 1f) {

            inMat.color = Color.Lerp(clrSource, Color.white, time);
            time += Time.deltaTime;
            yield return null;
        }

        Destroy(Insides.gameObject);
        GameCamera.SetCameraShake(3000, true, 0.1f);

        transform.SetParent(null, true);

        if (owner != null) {
            owner.Build();
        }

        // Unlike animateOpen, only the ribbons and balloons are thrown off here; the panels stay
        // to fold down.
        foreach (var part in RibbonParts) {

            var rt = part.transform;
            rt.SetParent(null, true);

            var p = part.gameObject.AddComponent<ObjectParticle>();
            p.Life = UnityEngine.Random.Range(1.3f, 2f);
            p.AngleSpeed = Vector3.one.RandomXYZ(-270f, 270f);
            p.Speed = 4 * (rt.position - Trans.position) + Vector3.up * 9;
            p.Gravity = Vector3.down * 10;
        }

        DustEffect.Play();
        TweenScaleMulti.Begin(
            Trans3D.gameObject,
            0.3f,
            Vector3.one,
            new Vector3(1.05f, 0.95f, 1.05f),
            new Vector3(0.9f, 1.15f, 0.9f),
            new Vector3(0.95f, 1.1f, 0.95f)
        );

        time = 0f;

        var pos = Trans3D.localPosition;
        // posTop is read once before the loop so all top parts follow the same path from the same
        // start.
        var posTop = Parts.First(null).localPosition;

        while (time <= 1f) {

            var sin = Mathf.Sin(time * Mathf.PI);
            Trans3D.localPosition = pos + Vector3.up * sin * 0.8f;

            foreach (var part in PartsTop) {
                // Top parts move from 0.4 above their start to Size.y below it, following the
                // tent's hop; at time 1 the cosine term and the sine lift are both 0.
                part.localPosition = Vector3.Lerp(
                    posTop + Vector3.up * Mathf.Cos(time * Mathf.PI * 0.5f) * 0.4f,
                    posTop - Vector3.up * Size.y,
                    time
                ) + Vector3.up * sin;
            }

            time += Time.deltaTime * 1.5f;

            yield return null;
        }
        Trans3D.localPosition = pos;

        foreach (var part in PartsTop) {
            part.localPosition = posTop - Vector3.up * Size.y;
            var sprite = part.GetComponent<SpriteRenderer>();
            if (sprite != null) {
                // After dropping, the top sprites are drawn behind the others so they sit under
                // the folding sides.
                sprite.sortingOrder = -1;
            }
        }

        var twn = TweenScaleMulti.Begin(
            Trans3D.gameObject,
            0.6f,
            Vector3.one,
            new Vector3(1.05f, 0.95f, 1.05f),
            new Vector3(1.09f, 0.88f, 1.09f),
            new Vector3(0.98f, 1.05f, 0.98f),
            Vector3.one
        );

        while (twn.enabled) {
            yield return null;
        }

        Trans.localScale = Vector3.one;

        time = 0f;
        var angle = 0.0f;
        while (time < 1f) {
            // Clamping time to 1 makes the final frame reach an eased value of exactly 1.
            time = Mathf.Min(1f, time + Time.deltaTime * 1.8f);
            // The curve is 1 - cos(time * pi/2), an ease-in; at time 0.5 it is about 0.29, so the
            // sides have turned about 26 degrees.
            var next = 1 - Mathf.Cos(time * Mathf.PI * 0.5f);

            // Only the change since the last frame is applied, so the rotations add up to exactly
            // 90 degrees on top of the panels' current rotation.
            var delta = next - angle;
            angle = next;

            foreach (var part in PartsSide) {
                part.Rotate(delta * 90, 0, 0, Space.Self);
            }

            yield return null;
        }
        foreach (var part in Parts) {
            if (part == null) {
                continue;
            }
            // Inactive parts, such as ribbons hidden by RibbonVisible, are destroyed instead of
            // animated.
            if (!part.gameObject.activeInHierarchy) {
                Destroy(part.gameObject);
                continue;
            }
            part.SetParent(null, true);
            var p = part.gameObject.AddComponent<ObjectParticle>();
            p.Life = UnityEngine.Random.Range(0.8f, 1.4f);
        }

        if (DustEffect.isPlaying) {
            yield return null;
        }

        Destroy(gameObject);
    }


    #region Regeneration


    private void Regenerate()
    {
        // Shine is unparented first so it survives the DestroyImmediate of the old hierarchy, and
        // is reattached to the new holder later.
        Shine.transform.SetParent(null, false);

        if (Trans != null) {
            // After an earlier Regenerate, Trans is the BBoard wrapper, so destroying it removes
            // the old holder and all of its parts.
            DestroyImmediate(Trans.gameObject);
        }

        var t = new GameObject("holder");

        Trans = t.transform;
        // Trans must point at the new holder before MakeInsides and MakePart run, because they
        // parent everything to Trans.
        Trans.localRotation = Quaternion.Euler(0f, 180f, 0f);

        // These are only capacity hints; the lists grow as the Make methods add to them.
        PartsTop = new List<Transform>(Mathf.CeilToInt(Size.x) * Mathf.CeilToInt(Size.z));
        PartsSide = new List<Transform>(2 * Mathf.CeilToInt(Size.x) + 2 * Mathf.CeilToInt(Size.z));
        Parts = new List<Transform>(PartsTop.Capacity + PartsSide.Capacity);



        Insides = MakeInsides();

        // Panels per side are at most half the length and close to length divided by height, with
        // at least one; for Size (6, 2, 4) this gives partsX = min(3, 3) = 3 and partsZ = min(2,
        // 2) = 2, so each panel is 2 long.
        var partsX = Mathf.Max(1, Mathf.Min(Mathf.FloorToInt(Size.x / 2f), Mathf.RoundToInt(Size.x / Size.y)));
        var partsZ = Mathf.Max(1, Mathf.Min(Mathf.FloorToInt(Size.z / 2f), Mathf.RoundToInt(Size.z / Size.y)));

        var partSizeX = Size.x / partsX;
        var partSizeZ = Size.z / partsZ;

        var partSizeMax = Mathf.Max(partSizeX, partSizeZ);

        for (var i = 0; i < partsX; i++) {

            if (GenerateBackSide) {

                MakeSideRight(i * partSizeX, Size.z, TentSide, partSizeX, -1);
                    
            }
            MakeSideRight(i * partSizeX, 0, TentSide, partSizeX, 1);

            var overlay = MakeSideRight(i * partSizeX, 0, TentSideOverlay, partSizeX, 2);
            // The overlay's height is set to the larger panel length on either axis so the
            // overlays on both faces match.
            overlay.localScale = overlay.localScale.SetY(partSizeMax);

        }
        for (var i = 0; i < partsZ; i++) {

            if (GenerateBackSide) {

                MakeSideLeft(Size.x, i * partSizeZ, TentSide, partSizeZ, -1);
            }

            MakeSideLeft(0, i * partSizeZ, TentSide, partSizeZ, 1);

            var overlay = MakeSideLeft(0, i * partSizeZ, TentSideOverlay, partSizeZ, 2);
            overlay.localScale = overlay.localScale.SetY(partSizeMax);
        }

        // Sorting orders layer the sprites: back sides -1, front sides 1, overlays 2, top 3,
        // ribbons 10 to 12, middle peg 21 and balloons 30.
        MakeTop(TentUp, 3);

        var trans = MakePart(MiddlePeg, -0.1f, -0.1f, 21);
        Billboard.ApplyBillboardRotation(trans, Camera.main, false, false, true);

        trans = MakePart(SidePeg, Size.x + 0.1f, -0.1f);
        Billboard.ApplyBillboardRotation(trans, Camera.main, false, false, true);

        trans = MakePart(SidePeg, -0.1f, Size.z + 0.1f);
        Billboard.ApplyBillboardRotation(trans, Camera.main, true, true, true);


        var renderers = new List<SpriteRenderer>();

        var tr = MakePart(RibbonSide, Size.x * 0.5f, 0, 10);
        tr.Rotate(0f, 0, 0);
        // The side ribbons are stretched 0.1 above the tent height so they reach the up ribbons
        // that are raised by the same amount.
        tr.localScale = new Vector3(1f, size.y + 0.1f, 1f);
        renderers.Add(tr.GetComponent<SpriteRenderer>());

        tr = MakePart(RibbonSide, 0, Size.z * 0.5f, 10);
        tr.Rotate(0f, -90, 0);
        tr.localScale = new Vector3(1f, size.y + 0.1f, 1f);
        renderers.Add(tr.GetComponent<SpriteRenderer>());

        tr = MakePart(RibbonUp, Size.x * 0.5f, Size.z, 11);
        tr.Translate(0, size.y + 0.1f, 0);
        tr.Rotate(90, 180, 0f);
        // The negative X scale mirrors the sprite; its length of half the depth runs from the back
        // edge to the top centre.
        tr.localScale = new Vector3(-1f, size.z * 0.5f, 1);
        renderers.Add(tr.GetComponent<SpriteRenderer>());

        tr = MakePart(RibbonUp, Size.x, Size.z * 0.5f, 11);
        tr.Translate(0, size.y + 0.1f, 0);
        tr.Rotate(-90, 90, 0f);
        tr.localScale = new Vector3(-1f, size.x * 0.5f, 1);
        renderers.Add(tr.GetComponent<SpriteRenderer>());

        tr = MakePart(RibbonMain, Size.x * 0.5f, Size.z * 0.5f, 12);
        tr.Translate(0, size.y + 0.15f, 0);
        tr.gameObject.AddComponent<Billboard>();
        renderers.Add(tr.GetComponent<SpriteRenderer>());

        tr = MakePart(Instantiate(BalloonsPrfab), Size.x * 0.5f, -0.45f);
        Billboard.ApplyBillboardRotation(tr, Camera.main, false, false, true);
        tr.localScale = new Vector3(1, 1, 1);
        // The balloons get sorting order 30 so they draw above every other part.
        tr.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>(true).sortingOrder = 30;
        renderers.AddRange(tr.GetComponentsInChildren<SpriteRenderer>(true));

        tr = MakePart(Instantiate(BalloonsPrfab), -0.45f, Size.z * 0.5f);
        Billboard.ApplyBillboardRotation(tr, Camera.main, false, false, true);
        tr.localScale = new Vector3(1, 1, 1);
        tr.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>(true).sortingOrder = 30;
        renderers.AddRange(tr.GetComponentsInChildren<SpriteRenderer>(true));



        RibbonParts = renderers.ToArray();

        Shine.transform.SetParent(Trans, false);

        // The holder has no parent yet, so its local position is a world position; it is offset by
        // half the footprint before being reparented with worldPositionStays set to true.
        Trans.localPosition = transform.position + new Vector3(size.x * 0.5f, 0, size.z * 0.5f);

        var shad = new GameObject("BBoard");
        shad.AddComponent<Billboard>();

        shad.transform.SetParent(transform, false);
        shad.transform.localPosition = Vector3.zero;

        Trans.SetParent(shad.transform, true);

        shad.transform.localScale = new Vector3(1, 1, 1);
        // The SortingGroup makes the whole tent sort as one unit against other sprites in the
        // scene.
        shad.AddComponent<UnityEngine.Rendering.SortingGroup>();

        // From here on, Trans3D is the rotated holder and Trans is the billboarded wrapper; the
        // animations depend on this split.
        Trans3D = Trans;
        Trans = shad.transform;

        Shine.transform.position = Trans.position;

        // Ribbons are shown while editing and hidden at play start until something sets
        // RibbonVisible to true.
        RibbonVisible = !Application.isPlaying;
    }


    private Transform MakePart(Sprite _sprite, Single _x, Single _y, Int32 _order = 0)
    {
        var group = new GameObject("part");
        var sprite = group.AddComponent<SpriteRenderer>();

        sprite.sprite = _sprite;

        // Every generated sprite uses the shared sprite material from Materials.Get instead of a
        // new instance.
        sprite.material = Materials.Get(MaterialType.Sprite);

        sprite.sortingOrder = _order;

        return MakePart(group, _x, _y);
    }


    /// <summary>
    /// The second coordinate is used as local Z, with Y always 0. Every object placed here joins
    /// Parts, so it is flung or destroyed when the tent opens or closes.
    /// </summary>
    private Transform MakePart(GameObject _object, Single _x, Single _y)
    {
        var transform = _object.transform;
        transform.SetParent(Trans, false);

        transform.localPosition = new Vector3(_x, 0, _y);

        Parts.Add(transform);
        return transform;
    }


    private Transform MakeSideLeft(Single _x, Single _y, Sprite _image, Single _scale = 1f, Int32 _order = 0)
    {
        var transform = MakePart(_image, _x, _y, _order);

        // The panel is moved up by the tent height and by half its length along Z in its own
        // space, so it hangs centred on its cell from the top edge.
        transform.Translate(0, size.y, 0.5f * _scale);
        // Choose with a single value always returns that value, so the panel is turned exactly 90
        // degrees.
        transform.Rotate(0, Choose(90f), 0);
        _scale *= sideScale;
        transform.localScale = new Vector3(_scale, size.y, _scale);

        PartsSide.Add(transform);

        return transform;
    }


    private Transform MakeSideRight(Single _x, Single _y, Sprite _image, Single _scale = 1f, Int32 _order = 0)
    {
        var transform = MakePart(_image, _x, _y, _order);

        // Same as MakeSideLeft but along X, and turned 180 degrees to face the other way.
        transform.Translate(0.5f * _scale, size.y, 0);
        transform.Rotate(0, Choose(180f), 0);
        _scale *= sideScale;
        transform.localScale = new Vector3(_scale, size.y, _scale);

        PartsSide.Add(transform);

        return transform;
    }


    private Transform MakeTop(Sprite _image, Int32 _order = 0)
    {
        // A single top sprite centred on the footprint, laid flat at the tent height and stretched
        // to Size.x by Size.z.
        var transform = MakePart(_image, size.x * 0.5f, Size.z * 0.5f, _order);

        transform.Translate(0, size.y, 0);
        transform.Rotate(90f, 0, 0);
        transform.localScale = new Vector3(Size.x, Size.z, 1);

        PartsTop.Add(transform);

        return transform;
    }


    /// <summary>
    /// Lays the shadow sprite flat 0.05 above the ground and scales it by Size; unlike the other
    /// builders it returns nothing and adds to no list but Parts.
    /// </summary>
    private void MakeBottom(Int32 _order = 0)
    {
        var transform = MakePart(TentShadow, 0, 0, _order);

        transform.Translate(0, 0.05f, 0);
        transform.Rotate(90f, 0, 0);
        transform.localScale = Size;
    }


    private Transform MakeInsides(Int32 _order = 0)
    {
        // The interior box is not added to Parts; the open and close coroutines destroy it
        // themselves.
        var go = Instantiate(ShadowBox);
        var r = go.GetComponent<Renderer>();
        if (r != null) {
            r.sortingOrder = _order;
        }
        var transform = go.transform;

        transform.SetParent(Trans, false);
        // For size (4, 2, 4) the box sits at (2.08, 1.04, 2.08) with scale (3.7, 1.65, 3.7), so it
        // stays just inside the panels.
        transform.localPosition = size * 0.52f;
        transform.localScale = size * 0.95f - new Vector3(0.1f, 0.25f, 0.1f);

        return transform;
    }


    #endregion


    #region Helpers


    private T Choose<T>(params T[] _values)
    {
        // The integer Random.Range excludes its upper bound, so the index is in [0, Length); an
        // empty array gives index 0 and the access throws.
        var idx = Random.Range(0, _values.Length);
        return _values[idx];
    }


    #endregion
}
