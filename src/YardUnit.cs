/*
 * A Unit living in a yard that scales its base size and speed by per-entity filter values and
 * reports the yard's units as its neighbours.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using UnityEngine;

public class YardUnit : Unit
{
    protected Collider collider;

    protected override void Awake()
    {
        base.Awake();

        collider = GetComponent<Collider>();

        if (appearancePrefab != null)
        {
            SetupAppearance();
        }
    }

    public void Set(Vector3 yardCenter, float yardWidth, float yardHeight)
    {
    }

    protected override float GetHalfSize()
    {
        // Size defaults to 0.5, and the half size is half of it: 0.5 gives 0.25, and a size of 2
        // gives 1.
        var sz = 0.5f;
        if(View)
            sz = FilterValues.GetValue(View.Entity.EntityData, "size", sz);
        return sz * 0.5f;
    }


    public override float Speed
    {
        get
        {
            if (View)
                return FilterValues.GetValue(View.Entity.EntityData, "speed", 1f) * base.Speed;
            return base.Speed;
        }
        set { base.Speed = value; }
    }

    protected override List<Unit> GetOthers()
    {
        // Requires the view's entity to be an EntityAnimal with a yard.
        var yard = ((EntityAnimal)View.Entity).Yard;
        var others = new List<Unit>(yard.Units.Count);
        foreach (var v in yard.Units)
            others.Add(v.unit);
        return others;
    }
}
