/*
 * Shows one language choice on a button, swapping between an active look (check shown, frame
 * hidden, active label) and a passive look (check hidden, frame shown, passive label). Both labels
 * get the same language name.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class LanguageToggleButton : MonoBehaviour
{
    [SerializeField]
    private GameObject okImage;

    [SerializeField]
    private Image frameImage;

    [SerializeField]
    private Text activeText;

    [SerializeField]
    private Text passiveText;

    [SerializeField]
    private LanguageCode _language;

    public LanguageCode language { get { return _language; } }
    public Button button { get; private set; }
    public void Init()
    {
        // The required Button is looked up only on the first call; later calls just refresh the
        // labels.
        if (button == null)
            button = GetComponent<Button>();
        // Capitalises only the first letter of the enum name and lowercases the rest, so a value
        // named FRENCH becomes French.
        var text = language.ToString().ToUpper().Substring(0,1) + language.ToString().ToLower().Substring(1);
        activeText.text = text;
        passiveText.text = text;
    }

    public void SetActive(bool active)
    {
        if (active)
        {
            okImage.SetActive(true);
            frameImage.enabled = false;
            passiveText.gameObject.SetActive(false);
            activeText.gameObject.SetActive(true);
        }
        else
        {
            okImage.SetActive(false);
            frameImage.enabled = true;
            activeText.gameObject.SetActive(false);
            passiveText.gameObject.SetActive(true);
        }
    }
}
