/*
 * A single-tile road at its own origin, drawn with the Path's tile sprites; its editing, tagging
 * and deletion hooks do nothing and its price is 0.
 */
using Mimenia.SDK.Road;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class PathFragment : RoadBase
{
    /// <summary>
    /// Needs Path.Instance to be set already, since the sprites come from it.
    /// </summary>
    private void Awake()
    {
        Init(new Vector2[] {Vector2.zero});
        var _pathSettings = Path.Instance.Settings;
        ReBuild(true, _pathSettings);
    }

    protected override void CheckCross(RoadPoint roadPoint)
    {
    }

    protected override void RefreshFlags()
    {
    }

    protected override void EditModeOn()
    {
    }

    protected override void EditModeOff()
    {
    }

    public override void SetTags(RoadPoint roadPoint)
    {
        
    }

    public override System.Collections.IEnumerator Delete()
    {
        yield break;
    }

    protected override int GetPrice()
    {
        return 0;
    }
}
