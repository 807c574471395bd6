/*
 * Declares a component with no fields or behaviour of its own.
 */
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using UnityEngine;

public class PortViewer : MonoBehaviour
{

    
}
