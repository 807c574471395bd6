/*
 * Holds inspector-assigned references for a tourist row: name and status texts, an avatar, and two
 * task icons, each paired with a status icon; Init has no body.
 */
using UnityEngine;
using UnityEngine.UI;

public class TouristLine : MonoBehaviour
{
    [SerializeField]
    private Text touristName;
    [SerializeField]
    private Text touristStatus;
    [SerializeField]
    private Image touristAvatar;
    [SerializeField]
    private Image touristTaskFirst;
    [SerializeField]
    private Image touristTaskFirstStatus;
    [SerializeField]
    private Image touristTaskSecond;
    [SerializeField]
    private Image touristTaskSecondStatus;

    public void Init()
    {
    }
}
