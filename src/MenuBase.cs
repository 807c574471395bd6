/*
 * A menu whose open state is its GameObject's active flag. Opening and closing also toggle the
 * shared window background for this menu and call MarkOpened or MarkClosed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class MenuBase : GUIElement<MenuBase>, IDeselectHandler
{
  public override void Init()
  {
    // Activating and then deactivating lets Awake run at init while the menu stays closed.
    gameObject.SetActive(true);
    gameObject.SetActive(false);
  }

  protected virtual void Awake()
  {
  }

  public bool IsOpened
  {
    get
    {
      return gameObject.activeSelf;
    }
  }

  public virtual void Open()
  {
    MarkOpened();
    gameObject.SetActive(true);
    Mimenia.SDK.GUI.WindowBackground.Show(true, this);
  }

  public virtual void Close()
  {
    gameObject.SetActive(false);
    Mimenia.SDK.GUI.WindowBackground.Show(false, this);
    MarkClosed();
  }

  public void OnDeselect(BaseEventData eventData)
  {
    Debug.Log("Click!!!");
  }
}
