/*
 * Uses the back fence sprite for BackLeft and BackRight, turns even sides 180 degrees and odd ones
 * 90, shifts the piece half a Gap along X or Z, and returns Gap.
 */
using UnityEngine;

public class ZoneBorderFence : ZoneBorderElement
{
    public Sprite FenceFront;
    public Sprite FenceBack;
    public float Gap = 1.5f;

    public override float Init(Side _side)
    {
        Renderer.sprite = _side < Side.FrontRight ? FenceBack : FenceFront;
        Trans.localRotation = (int)_side % 2 == 0 ? Quaternion.Euler(0, 180, 0) : Quaternion.Euler(0, 90, 0);
        Trans.localPosition = (int)_side % 2 == 0 ? new Vector3(Gap * 0.5f, 0, 0) : new Vector3(0, 0, Gap * 0.5f);

        return Gap;
    }
}
