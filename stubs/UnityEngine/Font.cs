// Stand-in for UnityEngine.Font, GUIContent and GUI (Unity engine fonts and immediate-mode GUI
// values): plain holders; nothing is drawn.
namespace UnityEngine
{
	public sealed class Font : Object
	{
		public Font() { }
	}

	public class GUIContent
	{
		public string text { get; set; } = "";
		public Texture image { get; set; }

		public GUIContent() { }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
	}

	public class GUI
	{
		// set when a GUI control changed its value
		public static bool changed { get; set; }
	}
}
