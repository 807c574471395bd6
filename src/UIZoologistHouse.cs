/*
 * Zoologist exchange window: it pages a list of card ids into the my-cards list, seven per page,
 * loading each page's items one at a time, and drops the id of a dragged recipe into the first
 * free of three slots when the drag ends. Exchange clears the slots and closes; OnShow wires
 * buttons and drag events and fills the cards, and OnHide removes them.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using System;
using System.Collections.Generic;
using System.Collections;

public class UIZoologistHouse : WindowBase {
    public Button CloseButton;
    public Button ExchangeButton;
    public UIZoologistSlots[] SlotsArray = new UIZoologistSlots[3];
    public GUIList MyCardsList;
    public GUIList ZoologistCardsList;

    public static UIZoologistHouse Instance;
  [SerializeField]
  private Button nextPageButton;

  [SerializeField]
  private Transform nextArrowImage;

  [SerializeField]
  private GroupLayoutPool pagesIndicators;

  List<UIZoologistCards> uiZoologistCards = new List<UIZoologistCards>();
  int currentId = -1;
  int itemOnPagesCount = 7;
  List<List<int>> recieptList = new List<List<int>>();
  int currentPageNumber = 0;

  /// <summary>
  /// Only cards sharing the clicked card's index end up active.
  /// </summary>
  public void ResetZoologistHundler(UIZoologistCards current)
  {
    foreach (UIZoologistCards card in uiZoologistCards) {
      card.Active = card.index == current.index;
    }
  }

  /// <summary>
  /// Slots are tried in array order; returns false when none is free.
  /// </summary>
  public bool AddCards(int id)
  {
    foreach (UIZoologistSlots slot in SlotsArray) {
      if (slot.Free)
      {
        slot.Init(id);
        return true;
      }
    }
    return false;
  }

  void ClearSlots()
  {
    foreach (UIZoologistSlots slot in SlotsArray) {
      slot.Init(-1);
    }
  }

  void Exchange()
  {
        ClearSlots();
        Close();
  }

  void OnDragStart(int id){
    currentId = id;
  }

  void OnDragEnd(int _id){
    // currentId comes from OnDragStart; without one it is -1, which leaves the chosen slot empty.
    AddCards(currentId);
    currentId = -1;
  }

  void NextPage(){
    currentPageNumber ++;
    // Past the last page it wraps to the first, e.g. with two pages page 1 goes to 0.
    if ( recieptList.Count > currentPageNumber ) {
            ShowCurrentPageReciept();
    } else {
      currentPageNumber = 0;
            ShowCurrentPageReciept();
    }
    SetIndicatorsActive();
  }

  protected override void Awake() {
    Instance = this;
    base.Awake();
  }

  /// <summary>
  /// Builds five zoologist cards, activates the third, and pages the ids 1 to 10.
  /// </summary>
  void Test(){
    for (int i = 0; i < 5; i++) {
      var card = (UIZoologistCards)ZoologistCardsList.getElement(i, true);
      card.Init(i);
      uiZoologistCards.Add(card);
    }

    uiZoologistCards[2].Active = true;

    var list = new List<int>()
        {
            1,2,3,4,5,6,7,8,9,10
        };

    SetList(list);
  }

  void ShowCurrentPageReciept()
    {
        MyCardsList.Clear(0);
        // Stopping running coroutines cancels a page still loading before the new one starts.
        StopAllCoroutines();
        StartCoroutine(LoadItemCoroutine());
    }

    IEnumerator LoadItemCoroutine()
    {
        int i = 0;
        isLoading = true;
        Quaternion zeroQuaternion = new Quaternion(0, 0, 0, 0);

        while (i < recieptList[currentPageNumber].Count)
        {
          UIMyCardsItem mycard = (UIMyCardsItem)MyCardsList.getElement(i, true);

          // The second argument is the position on the page, shown as the item's count text.
          mycard.Init(recieptList[currentPageNumber][i], i);

          mycard.transform.localRotation = zeroQuaternion;
          i += 1;

          // Waits spread the page over AnimationTime, e.g. 3 items wait a third of it each.
          yield return new WaitForSeconds(AnimationTime / recieptList[currentPageNumber].Count);
        }

        StopAllCoroutines();
    }

  void SetIndicatorsActive()
  {
    pagesIndicators.Clear();

    // The arrow is flipped horizontally on every page but the first.
    nextArrowImage.localScale = currentPageNumber == 0 ? Vector3.one : new Vector3(-1, 1, 1);

    for (int i = 0; i < recieptList.Count; i++) {
      var element = pagesIndicators.getElement(i, true).GetComponent<SpriteToggle>();

      element.active = i == currentPageNumber;
    }
  }

  void SetList(List<int> _reciept){
    recieptList.Clear();
    nextPageButton.transform.parent.gameObject.SetActive(true);
    int count = 0;
    List<int> nextList = new List<int>();

        // With 7 per page, ids 1 to 10 give pages 1–7 and 8–10: the eighth id finds count at 7,
        // closes the first page and starts the next with count 1.
        foreach(var recipe in _reciept) 
        {
            if (count < itemOnPagesCount)
            {
                count++;
          nextList.Add(recipe);
            }
            else
            {
          // A copy is stored because nextList is cleared and reused.
          recieptList.Add(new List<int>(nextList));
          nextList.Clear();
          nextList.Add(recipe);
                count = 1;
            }
        }

        if (nextList.Count > 0)
        {
      recieptList.Add(new List<int>(nextList));
      nextList.Clear();
        }

    SetIndicatorsActive();
    ShowCurrentPageReciept();
  }

  public override void OnShow() {

    // These listeners are removed in OnHide, keeping them from piling up across openings.
    CloseButton.onClick.AddListener(()=>Close());
    ExchangeButton.onClick.AddListener(()=> Exchange());
    nextPageButton.onClick.AddListener(() => NextPage());

    UIEventManager.onReciepeDragStart += OnDragStart;
    UIEventManager.onReciepeDragEnd += OnDragEnd;
    Test();
    base.OnShow();
  }

  public override void OnHide() {
    CloseButton.onClick.RemoveAllListeners();
    ExchangeButton.onClick.RemoveAllListeners();
    nextPageButton.onClick.RemoveAllListeners();
    MyCardsList.Clear(0);
    ZoologistCardsList.Clear(0);
    uiZoologistCards.Clear();
    UIEventManager.onReciepeDragStart -= OnDragStart;
    UIEventManager.onReciepeDragEnd -= OnDragEnd;
    currentId = -1;
    base.OnHide();
  }
}
