using UnityEngine;

/// <summary>
/// Flat marker under the selected map object, sized to its footprint. A dynamic object is followed
/// every frame. Made on first use when the scene has none.
/// </summary>
public class SelectionHighlight : MonoBehaviour
{
	private static SelectionHighlight _instance;

	public static SelectionHighlight instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("SelectionHighlight").AddComponent<SelectionHighlight>();
			}
			return _instance;
		}
	}

	public Transform Marker;

	private MapObject target;
	private bool follow;

	void Awake()
	{
		_instance = this;
		if (Marker == null)
		{
			Marker = new GameObject("marker").transform;
			Marker.SetParent(transform, false);
			Marker.gameObject.AddComponent<SpriteRenderer>();
		}
		Marker.gameObject.SetActive(false);
	}

	public void ShowHighlight(MapObject _target, bool _follow)
	{
		target = _target;
		follow = _follow;
		Place();
		Marker.gameObject.SetActive(target != null);
	}

	public void Hide()
	{
		target = null;
		Marker.gameObject.SetActive(false);
	}

	void LateUpdate()
	{
		if (target == null)
		{
			if (Marker.gameObject.activeSelf)
			{
				Hide();
			}
			return;
		}
		if (follow)
		{
			Place();
		}
	}

	private void Place()
	{
		if (target == null)
		{
			return;
		}
		// Lies on the ground under the footprint, a little above it so it is not hidden.
		Bounds box = target.BoundingBox;
		Marker.position = new Vector3(box.center.x, 0.01f, box.center.z);
		Marker.rotation = Quaternion.Euler(90f, 0f, 0f);
		Marker.localScale = new Vector3(box.size.x, box.size.z, 1f);
	}
}
