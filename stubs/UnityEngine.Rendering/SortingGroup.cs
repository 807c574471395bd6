// Stand-in for UnityEngine.Rendering.SortingGroup (Unity engine: sorts a renderer hierarchy as one):
// holds its sorting order.
namespace UnityEngine.Rendering
{
	public sealed class SortingGroup : Behaviour
	{
		[SerializeField] int m_SortingOrder;

		public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
	}
}
