// Stand-in for Unity's UnityEngine.UI.Text and TextGenerator: holds the string; the generator lays the
// characters out on one line with a fixed advance of half the font size (no glyphs are rendered).
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private Font m_Font;
		[SerializeField] private int m_FontSize = 14;
		private TextGenerator m_Generator;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }

		public TextGenerator cachedTextGenerator
		{
			get
			{
				if (m_Generator == null) m_Generator = new TextGenerator();
				m_Generator.Populate(m_Text, m_FontSize, rectTransform != null ? rectTransform.rect : new Rect());
				return m_Generator;
			}
		}
	}
}

namespace UnityEngine
{
	public struct UICharInfo
	{
		public Vector2 cursorPos;
		public float charWidth;
	}

	public class TextGenerator
	{
		private readonly List<UICharInfo> m_Characters = new List<UICharInfo>();
		public IList<UICharInfo> characters { get { return m_Characters; } }
		public Rect rectExtents { get; private set; }

		// Left-aligned single line starting at the rect's left edge.
		internal void Populate(string text, int fontSize, Rect extents)
		{
			rectExtents = extents;
			m_Characters.Clear();
			float advance = fontSize * 0.5f, x = extents.xMin;
			foreach (char c in text ?? string.Empty)
			{
				m_Characters.Add(new UICharInfo { cursorPos = new Vector2(x, extents.yMax), charWidth = advance });
				x += advance;
			}
		}
	}
}
