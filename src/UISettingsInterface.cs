/*
 * Runs the settings window: sound and music toggles, language buttons, Facebook login and logout,
 * and buttons for a forum, a help e-mail, a privacy page and a system info window. Awake wires the
 * toggles and language buttons once and stores the instance whose helpEMail the static MakeReport
 * reads. OnShow attaches the link buttons and syncs the toggles through Init. OnHide removes those
 * link listeners, so each opening starts with one listener per button.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Effects;
using Mimenia.SDK;
using Mimenia.SDK.Audio;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Net;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Config;
using Facebook.Unity;

public class UISettingsInterface : WindowBase
{
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private SpriteToggle soundButton;
    [SerializeField]
    private SpriteToggle musicButton;
    [SerializeField]
    private Button facebookButton;
    [SerializeField]
    private Button forumButton;
    [SerializeField]
    private Button helpButton;
    [SerializeField]
    private Button policyButton;
    /// <summary>
    /// Filled in Awake with every child LanguageToggleButton, including inactive ones, and read by
    /// SwitchLanguage to highlight the chosen language.
    /// </summary>
    private LanguageToggleButton[] langList;
    [SerializeField]
    private Button infoButton;
    private static UISettingsInterface instance;
    /// <summary>
    /// Recipient address that MakeReport puts into the mailto link.
    /// </summary>
    [SerializeField]
    private string helpEMail;

    protected override void Awake()
    {
        base.Awake();
        // MakeReport is static and reads helpEMail through this field, so it needs Awake to have
        // run on a settings window first.
        instance = this;
        closeButton.onClick.AddListener(Close);
        facebookButton.onClick.AddListener(() =>
        {
            // Logout turns the icon off at once, while on login the icon turns on only inside the
            // callback passed to FacebookLogin.
            SpriteToggle st = facebookButton.GetComponent<SpriteToggle>();
            if(SocialManager.facebookLoggedIn)
            {
                SocialManager.FacebookLogout();
                st.active = false;
            }
            else
                SocialManager.FacebookLogin(() => { st.active = true; });
        });
        // Passing true also collects language buttons under inactive objects.
        langList = GetComponentsInChildren<LanguageToggleButton>(true);
        for (int i = 0; i < langList.Length; i++)
        {
            // Copying into a local gives each closure its own toggle, since all iterations share
            // the loop variable i.
            LanguageToggleButton toggle = langList[i];
            toggle.Init();
            // Existing listeners are cleared first so each language button carries only the
            // handler below.
            toggle.button.onClick.RemoveAllListeners();
            toggle.button.onClick.AddListener(() =>
            {
                Debug.Log(toggle.language.ToString());
                // The global switch happens first, then the local SwitchLanguage marks only the
                // matching button active.
                Language.SwitchLanguage(toggle.language);
                SwitchLanguage(toggle.language);
            });
        }
        soundButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Toggles from the current value and reads it back, so the icon shows whatever state
            // SoundManager ends with; the music button below works the same way.
            SoundManager.ToggleSound(!SoundManager.sfx);
            soundButton.active = SoundManager.sfx;
        });
        musicButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            SoundManager.ToggleMusic(!SoundManager.music);
            musicButton.active = SoundManager.music;
        });
    }

    void Help()
    {
        MakeReport();
    }

    public static void MakeReport(string _additionalInfo = null)
    {
        // Subject and body are URL-escaped separately so line breaks and symbols survive inside
        // the mailto link.
        string subject = "help to " + Player.Current.UserId;
        subject = StringUtils.EscapeURL(subject);
        string user = PlayerPrefs.GetString("data_0");
        string body;
        // With no extra info the body has four blocks: two localized lines, the bundle info and
        // the string stored under data_0. A non-null argument is inserted as a fifth block before
        // that stored string.
        if (_additionalInfo == null)
            body = string.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}\r\n\r\n{3}\r\n", Language.Get("report_write"), Language.Get("report_not_erase"), CurrentBundle.fullInfo, user);
        else
            body = string.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}\r\n\r\n{3}\r\n\r\n{4}\r\n", Language.Get("report_write"), Language.Get("report_not_erase"), CurrentBundle.fullInfo, _additionalInfo, user);
        body = StringUtils.EscapeURL(body);
        string emailLink = "mailto:" + instance.helpEMail + "?subject=" + subject + "&body=" + body;
        NativeTools.OpenURL(emailLink);
    }

    private void OpenPolicy()
    {
        NativeTools.OpenURL("http://mimenia.com/privacy.html");
    }

    private void SwitchLanguage(LanguageCode lang)
    {
        // Each button is active only when its language equals lang, so if nothing matches, every
        // button is off.
        foreach (LanguageToggleButton langButton in langList)
            langButton.SetActive(langButton.language == lang);
    }

    void Init()
    {
        // Called from OnShow so the icons match the current sound, music, language and login state
        // at each opening.
        soundButton.active = SoundManager.sfx;
        musicButton.active = SoundManager.music;
        SwitchLanguage(Language.CurrentLanguage);
        facebookButton.GetComponent<SpriteToggle>().active = SocialManager.facebookLoggedIn;
    }

    public static void Show()
    {
        GUIManager.Instanse.GetWindow<UISettingsInterface>().Open();
    }

    public override void OnShow()
    {
        // These listeners are added on every show and cleared in OnHide, unlike the close, toggle
        // and language buttons, which are wired once in Awake.
        forumButton.onClick.AddListener(() => { NativeTools.OpenURL(BundleManager.forumLink); });
        helpButton.onClick.AddListener(Help);
        infoButton.onClick.AddListener(() => { GUIManager.Instance.GetWindow<UISystemInfo>().Show(CurrentBundle.fullInfo); });
        policyButton.onClick.AddListener(OpenPolicy);
        Init();
    }

    public override void OnHide()
    {
        forumButton.onClick.RemoveAllListeners();
        helpButton.onClick.RemoveAllListeners();
        policyButton.onClick.RemoveAllListeners();
        infoButton.onClick.RemoveAllListeners();
    }
}
