/*
 * Drag item showing a count, whose background is hidden while dragged and shown again when the
 * drag ends.
 */
using UnityEngine.EventSystems;

public class UIMyCardsItem : DragItemPrefab {

  public void Init(int id, int count)
  {
    myId = id;
    countText.text = count.ToString();
  }

  public override void OnBeginDrag(PointerEventData eventData)
  {
    ActiveBG(false);
    base.OnBeginDrag(eventData);
  }

  public override void OnEndDrag(PointerEventData eventData)
  {
    ActiveBG(true);
    base.OnEndDrag(eventData);
  }
}
