/*
 * A border element that shows a randomly chosen sprite variant turned to face the main camera. It
 * returns a random size between that variant's SizeMin and SizeMax.
 */
using System;
using UnityEngine;

public class ZoneBorderBillboard : ZoneBorderElement
{
    [Serializable]
    class Variant
    {
        public Sprite Sprite;
        public bool RandomizeSide = true;
        public float SizeMin = 0.8f;
        public float SizeMax = 2.0f;
    }

    [SerializeField] Variant[] Variants;

    public override float Init(Side _side)
    {
        var variant = Variants.GetRandom();
        // Without randomizing, the odd sides, BackRight and FrontLeft, face right.
        var faceRight = variant.RandomizeSide ? Choose(true, false) : (int)_side % 2 != 0;

        Trans.localScale = Vector3.one;
        Trans.Translate(Vector3.one.RandomXZ(-0.2f, 0.2f));
        Renderer.sprite = variant.Sprite;
        Billboard.ApplyBillboardRotation(transform, Camera.main, faceRight);
        return UnityEngine.Random.Range(variant.SizeMin, variant.SizeMax);
    }
}
