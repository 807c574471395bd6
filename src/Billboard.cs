using UnityEngine;

/// <summary>
/// Keeps a sprite turned toward the main camera every frame; the static helpers turn an object
/// once.
/// </summary>
public class Billboard : MonoBehaviour
{
	void LateUpdate()
	{
		ApplyBillboardRotation(transform, Camera.main);
	}

	/// <param name="_faceRight">Mirror the sprite so it faces right.</param>
	/// <param name="_byRotation">Mirror by half a turn about the vertical axis instead of a negative
	/// x scale.</param>
	/// <param name="_upright">Only turn about the vertical axis, so the object stays standing.</param>
	public static void ApplyBillboardRotation(Transform _trans, Camera _camera, bool _faceRight = false, bool _byRotation = false, bool _upright = false)
	{
		if (_camera == null)
		{
			return;
		}
		ApplyBillboardRotation(_trans, _camera.transform.rotation, _faceRight, _byRotation, _upright);
	}

	public static void ApplyBillboardRotation(Transform _trans, Quaternion _rotation, bool _faceRight = false, bool _byRotation = false, bool _upright = false)
	{
		if (_upright)
		{
			_rotation = Quaternion.Euler(0f, _rotation.eulerAngles.y, 0f);
		}

		if (_faceRight && _byRotation)
		{
			_rotation = _rotation * Quaternion.Euler(0f, 180f, 0f);
		}
		_trans.rotation = _rotation;

		if (_faceRight && !_byRotation)
		{
			Vector3 scale = _trans.localScale;
			scale.x = -Mathf.Abs(scale.x);
			_trans.localScale = scale;
		}
	}
}
