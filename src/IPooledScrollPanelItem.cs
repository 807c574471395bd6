using UnityEngine;

/// <summary>
/// A row of PooledScrollPanel: it shows the Data it is given; OnShow and OnHide tell when it comes
/// into view and when it goes back to the pool.
/// </summary>
public interface IPooledScrollPanelItem
{
	object Data { get; set; }

	void OnShow();

	void OnHide();

	GameObject gameObject { get; }

	Transform transform { get; }
}
