/*
 * Holds one dialog button's Button, background Image and label Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDialogButton : MonoBehaviour
{
    public Button Button;
    public Image Image;
    public Text Text;
}
