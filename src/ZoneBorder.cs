/*
 * Shows or hides the serialized trans object along with this component's enabled state.
 */
using UnityEngine;

public class ZoneBorder : MonoBehaviour
{
    [SerializeField, HideInInspector] private Transform trans;

    void OnEnable() { trans.gameObject.SetActive(true); }

    void OnDisable() { trans.gameObject.SetActive(false); }
}
