/*
 * Serializable pair containers: a generic Pair<T> plus float and int versions. All of them derive
 * from the empty _Pair so they share one base type, and their public fields are serialized by
 * Unity.
 */
using UnityEngine;
using System;

public class _Pair
{
}

[Serializable]
public class Pair<T> : _Pair
{
    public Pair(T _left, T _right)
    {
        this.Left = _left;
        this.Right = _right;
    }

    public T Left;
    public T Right;
}

[Serializable]
public class FloatPair : _Pair
{
    public FloatPair(float _left, float _right)
    {
        this.Left = _left;
        this.Right = _right;
    }

    public float Left;
    public float Right;
}

[Serializable]
public class IntPair : _Pair
{
    public IntPair(int _left, int _right)
    {
        this.Left = _left;
        this.Right = _right;
    }

    public int Left;
    public int Right;
}
