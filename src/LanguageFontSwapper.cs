/*
 * Swaps fonts on a fixed list of Text components when the language changes, using mappings from
 * LanguageFontSwapperSettings. On the first swap it records each target's current font as the
 * original. Every later change restores the originals before matching, so mappings never chain. A
 * language with no settings entry reverts to the originals if a swap had been applied. OnEnable
 * applies the current language at once.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LanguageFontSwapper : LanguageReciever
{
    private class OrignalState
    {
        public Text Target;
        public Font Font;

        public OrignalState(Text _target)
        {
            Target = _target;
            Font = _target.font;
        }

        public void DoRevert()
        {
            Target.font = Font;
        }
    }

    [SerializeField]
    private Text[] possibleTargets = new Text[0];

    /// <summary>
    /// Makes sure the revert happens once after a swap and not on every unmatched language.
    /// </summary>
    private bool isSwapped;
    private OrignalState[] RevertInfo;

    protected override void OnEnable()
    {
        base.OnEnable();

        ChangedLanguage(Language.CurrentLanguage);
    }

    public override void ChangedLanguage(LanguageCode _code)
    {
        LanguageFontSwapperSettings.SwapInfo info = LanguageFontSwapperSettings.GetInfo(_code);
        if (info == null)
        {
            if (isSwapped && RevertInfo != null)
            {
                for (int i = RevertInfo.Length - 1 ; i >= 0 ; i--)
                    RevertInfo[i].DoRevert();

                isSwapped = false;
            }
            return;
        }
        else
            isSwapped = true;

        if (RevertInfo == null)
        {
            // Captured lazily at the first swap, so the fonts present at that moment count as
            // originals.
            RevertInfo = new OrignalState[possibleTargets.Length];

            for (int i = possibleTargets.Length - 1 ; i >= 0 ; i--)
                RevertInfo[i] = new OrignalState(possibleTargets[i]);
        }

        for (int i = possibleTargets.Length - 1 ; i >= 0 ; i--)
        {
            RevertInfo[i].DoRevert();
            Text target = possibleTargets[i];

            // The loop runs backwards, so when two entries share a source font, the one listed
            // later in Swaps wins.
            for (int j = info.Swaps.Length - 1 ; j >= 0 ; j--)
            {
                LanguageFontSwapperSettings.SwapTarget swap = info.Swaps[j];
                // Only the first matching source font is swapped. The original font is restored
                // first, so matching is always against it.
                if (swap.Source == target.font)
                {
                    target.font = swap.Target;

                    break;
                }
            }
        }
    }
}
