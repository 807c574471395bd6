/*
 * Fills a Text with the localized string for a stored tag, using either the capitalized or the
 * plain lookup. The text is rewritten on enable, on language change, when Localize sets a new tag
 * and on UpdateData. When Language.ReverseWrap is set, the text is also passed to
 * Extensions.ReWrap.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public class UILocale : LanguageReciever
    {
        [SerializeField, LocaleTagAttribute]
        private string _tag;
        [SerializeField]
        private bool capital;
        private Text _text;

        public string LocaleTag { get { return _tag; } }

        public override void ChangedLanguage(LanguageCode language)
        {
            reWrite();
        }

        private void reWrite()
        {
            // An empty tag leaves the existing text untouched.
            if (string.IsNullOrEmpty(_tag))
                return;
            // The Text is cached: own component first, otherwise the first Text found among the
            // children.
            if (_text == null)
                _text = GetComponent<Text>();
            if (_text == null)
            {
                Text[] _texts = GetComponentsInChildren<Text>();
                if (_texts != null && _texts.Length > 0)
                    _text = _texts[0];
            }
            if (_text != null)
            {
                _text.text = capital ? Extensions.CapitalLocalize(_tag) : Extensions.Localize(_tag);
                
                if(Language.ReverseWrap ) Extensions.ReWrap(_text);

            }
        }

        public void Localize(string pTag)
        {
            // The tag is stored before rewriting so later language changes use it too.
            _tag = pTag;
            reWrite();
        }

        public void UpdateData()
        {
            reWrite();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            reWrite();
        }
    }
}
