/*
 * Holds per-language font swap lists and exposes them through a static instance set in OnEnable,
 * also in edit mode. The most recently enabled instance wins. Without one, Swappers and GetInfo
 * return null. GetInfo returns the first entry whose Code matches.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class LanguageFontSwapperSettings : MonoBehaviour
{
    private static LanguageFontSwapperSettings instance;

    [Serializable]
    public class SwapTarget
    {
        public Font Source;
        public Font Target;
    }

    [Serializable]
    public class SwapInfo
    {
        public LanguageCode Code;
        public SwapTarget[] Swaps = new SwapTarget[1];
    }

    [SerializeField]
    private SwapInfo[] swappers = new SwapInfo[0];

    void OnEnable()
    {
        instance = this;
    }

    public static SwapInfo[] Swappers
    {
        get { return instance != null ? instance.swappers : null; }
    }

    public static SwapInfo GetInfo(LanguageCode _code)
    {
        if (instance == null)
            return null;

        foreach (SwapInfo s in instance.swappers)
            if (s.Code == _code)
                return s;

        return null;
    }
}
