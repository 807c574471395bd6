/*
 * Main HUD with seven buttons, each wired to its own show handler. The static instance gives other
 * code a single access point, and DontDestroyOnLoad keeps the HUD across scene loads.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.GUI;


public class mainInterface : MonoBehaviour {
    [SerializeField] private Button friendsButton;
    [SerializeField] private Button shopButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button diamondsButton;
    [SerializeField] private Button fbButton;
    [SerializeField] private Button plusCoinButton;
    [SerializeField] private Button plusDiamondsButton;

    public static mainInterface instance;
    

    void Awake()
    {
        // Only the first instance registers itself and wires buttons; later copies destroy
        // their whole GameObject.
        if(instance == null)
        {
            instance = this;
            // DontDestroyOnLoad is given the component, but Unity applies it to the whole
            // GameObject, which has to be a root object for it to take effect.
            DontDestroyOnLoad(this);

        // Listeners are added only on the kept instance, so a duplicate never runs handlers before
        // its deferred destruction.
        friendsButton.onClick.AddListener(FriendsShow);
        shopButton.onClick.AddListener(ShopShow);
        settingsButton.onClick.AddListener(SettingsShow);
        diamondsButton.onClick.AddListener(DiamondsShow);
        fbButton.onClick.AddListener(FbShow);
        plusCoinButton.onClick.AddListener(PlusCoinShow);
        plusDiamondsButton.onClick.AddListener(PlusDiamondsShow);

        }
        else Destroy(gameObject);
    }


    void FriendsShow()
    {
        
    }

    void ShopShow()
    {

    }

    void SettingsShow()
    {

    }

    void DiamondsShow()
    {

    }

    void FbShow()
    {

    }

    void PlusCoinShow()
    {

    }

    void PlusDiamondsShow()
    {

    }
}
