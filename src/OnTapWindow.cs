/*
 * When tapped, opens the window of the inspector-chosen type, but only while the active player is
 * current.
 */
using UnityEngine;
using Mimenia.SDK.GUI;

public class OnTapWindow : MonoBehaviour
{
  [TypeSerialisedFilter(typeof(WindowBase), false)]
  public TypeSerialized WindowType;

  private void OnTap()
  {
    if (!Mimenia.SDK.Player.Active.IsCurrent())
    {
      return;
    }
    WindowBase wb = GUIManager.Instanse.GetWindow((System.Type)WindowType);
    if (wb != null)
    {
      wb.Open();
    }
  }
}
