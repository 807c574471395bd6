using UnityEngine;

/// <summary>
/// Marker over the selected road tile; a map object selection hides it. Made on first use when the
/// scene has none.
/// </summary>
public class RoadHighlight : MonoBehaviour
{
	private static RoadHighlight _instance;

	public static RoadHighlight instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("RoadHighlight").AddComponent<RoadHighlight>();
			}
			return _instance;
		}
	}

	void Awake()
	{
		_instance = this;
	}

	public void Hide()
	{
		for (int i = transform.childCount - 1; i >= 0; i--)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}
	}
}
