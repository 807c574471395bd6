// Stand-in for Unity's UnityEngine.UI layout components (LayoutElement, GridLayoutGroup):
// they hold their settings; no layout pass runs since nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		public float flexibleWidth = -1f;
	}

	public class GridLayoutGroup : UIBehaviour
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public Axis startAxis = Axis.Horizontal;
		public Vector2 cellSize = new Vector2(100f, 100f);
	}
}
