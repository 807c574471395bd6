/*
 * Quest button labelled from its FBType and a friend count; it clears old listeners, then shows
 * the done flag or wires a click.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK;


public class UISuperFriendlyButton : MonoBehaviour {
  public Text buttonText;
  public Image doneFlag;
  public Button button;
  public int FBType;


  public void Init( Action<int> onClick, int friendCount ) {
    buttonText.text = Language.Get("FB_QUEST_" + FBType, friendCount.ToString());
    button.onClick.RemoveAllListeners();
    // Example: FBType 2 stays clickable at quest stage 1 and shows the done flag from stage 2.
    if ( UISuperFriendly.QuestStage < FBType ) {
      doneFlag.gameObject.SetActive( false );
      button.onClick.AddListener( () => {
        onClick( FBType);
      } );
      return;
    }
    doneFlag.gameObject.SetActive( true );
  }

  public bool IsComplete {
    set {
      var image = GetComponent<ImageToggle> ();
      if ( image != null ) {
        image.Active = value;
      }
    }
  }

}
