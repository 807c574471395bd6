// Stand-in for UnityEngine.Gizmos (Unity engine editor scene drawing): with no scene view the draw
// calls do nothing; the colour and matrix are kept.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
