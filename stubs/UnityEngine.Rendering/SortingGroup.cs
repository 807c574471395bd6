// Stand-in for UnityEngine.Rendering.SortingGroup (Unity engine: sorts a renderer hierarchy as one):
// holds its sorting layer and order.
namespace UnityEngine.Rendering
{
	public sealed class SortingGroup : Behaviour
	{
		[SerializeField] int m_SortingOrder;
		[SerializeField] int m_SortingLayerID;

		public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
		public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
		public string sortingLayerName { get => SortingLayer.IDToName(m_SortingLayerID); set => m_SortingLayerID = SortingLayer.NameToID(value); }
	}
}
