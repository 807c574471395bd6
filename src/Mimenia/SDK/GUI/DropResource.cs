/*
 * Component that only exposes one UI Image reference for other code to fill.
 */
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public class DropResource : MonoBehaviour
    {
        public Image image;
    }
}
