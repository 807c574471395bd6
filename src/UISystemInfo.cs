/*
 * Opens a window, then shows the text passed to Show; the close button is wired once in Awake.
 */
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UISystemInfo : WindowBase
{
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Text infoText;

    private void Awake()
    {
        closeButton.onClick.AddListener(() => Close());
    }

    public void Show(string pInfo)
    {
        Open();
        infoText.text = pInfo;
    }
}
