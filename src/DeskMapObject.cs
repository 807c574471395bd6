/*
 * Opens the orders window whenever this map object is tapped.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;

public class DeskMapObject : MapObject
{
    public override void OnTap()
    {
        GUIManager.Instanse.OpenWindow<UIOrdersInterface>();
    }
}
