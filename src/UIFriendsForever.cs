/*
 * Window that connects each of its four buttons to its own click handler in Awake, then runs the
 * base window's Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;


public class UIFriendsForever : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button connectFBButton;
    [SerializeField] private Button likeGroupButton;
    [SerializeField] private Button settleFriendsButton;

    
    void Start()
    {
    

    }

    
    void Update()
    {

    }

    /// <summary>
    /// Listeners are added here because Awake runs once per component. Adding them on every enable
    /// would stack duplicate calls on each button.
    /// </summary>
    protected override void Awake()
    {
        closeButton.onClick.AddListener(CloseButtonClick);
        connectFBButton.onClick.AddListener(ConnectFaceBook);
        likeGroupButton.onClick.AddListener(LikeOurGroup);
        settleFriendsButton.onClick.AddListener(SettleFiveFriends);

        base.Awake();
    }

    void CloseButtonClick()
    {
        
    }

    void ConnectFaceBook()
    {

    }

    void LikeOurGroup()
    {

    }

    void SettleFiveFriends()
    {

    }

    void OnEnabled()
    {

    }

    void OnDisable()
    {

    }
}
