/*
 * Rating prompt window. The vote button runs the caller's action, opens the app link, logs a
 * statistic and closes. The report button closes the window and opens a prefilled support email.
 * OnShow wires close and report and logs the request, LoadData opens the window and then adds the
 * vote handler, and OnHide clears all three buttons.
 */
using Mimenia.SDK.GUI;
using System;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Config;
using Mimenia.SDK.Tools;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;

/// <summary>
/// Окно голосования за игру
/// </summary>
public class UIVoteInterface : WindowBase
{
    [SerializeField]
    Button closeButton;
    [SerializeField]
    Button voteButton;
    [SerializeField]
    Button reportButton;
    [SerializeField]
    string helpEMail;

    protected override void Awake()
    {
        Settings = WindowSettings.ManualCloseOnly;
        base.Awake();
    }

    public override void OnShow()
    {        
        closeButton.onClick.AddListener(Close);
        reportButton.onClick.AddListener(Help);
        Statistics.VoteRequest();
    }
    public override void OnHide()
    {
        closeButton.onClick.RemoveAllListeners();
        voteButton.onClick.RemoveAllListeners();
        reportButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Загрузка данных и открытие окна
    /// </summary>
    public void LoadData(Action Vote)
    {
        Open();
        voteButton.onClick.AddListener(() =>
        {
            Vote();
            NativeTools.OpenURL(BundleManager.AppLink());
            Statistics.VoteFollow();
            Close();
        });
    }

    void Help()
    {
        Close();
        string topic = StringUtils.EscapeURL("help to " + Player.Current.UserId);
        string data = PlayerPrefs.GetString("data_0");
        // The body puts the saved data_0 preference first, then the localized do-not-erase note,
        // then the writing prompt, separated by blank lines; subject and body are URL-escaped for
        // the mailto link.
        string text = StringUtils.EscapeURL(string.Format(
    "{2}\r\n\r\n\r\n\r\n\r\n{1}\r\n\r\n{0}", Language.Get("report_write"), Language.Get("report_not_erase"), data));

        string uri = "mailto:" + helpEMail + "?subject=" + topic + "&body=" + text;
        NativeTools.OpenURL(uri);
    }


    /// <summary>
    /// Статическое окрытие окна
    /// </summary>
    public static void Show(Action Vote)
    {
        GUIManager.Instanse.GetWindow<UIVoteInterface>().LoadData(Vote);
    }
}
