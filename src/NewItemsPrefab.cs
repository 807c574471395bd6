/*
 * Displays one tile in a news list, for a new item, a new entity or a capacity gain. Clicking it
 * opens the quest hint window for that id and enlarges the icon. Enlarging subscribes to the
 * global window-closed event, and the next window that closes shrinks the icon back and
 * unsubscribes.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NewItemsPrefab : MonoBehaviour, IPointerClickHandler{

	[SerializeField]
	private Image itemImage;
	[SerializeField]
	private Image newImage;
    [SerializeField]
    private Text countText;
    
	private bool isEntity = false;
	/// <summary>
	/// Stays -1 until one of the Init methods runs. isEntity tells the hint window which kind of id
	/// this is.
	/// </summary>
	private int myItem = -1;

	public void OnPointerClick(PointerEventData eventData) {
		IconScale = true;
        GUIManager.Instanse.GetWindow<UIQuestHint>().Init(myItem,isEntity);
    }

	public void InitItem(int id){
		myItem = id;
        isEntity = false;
        newImage.gameObject.SetActive(true);
        countText.gameObject.SetActive(false);
		itemImage.sprite = ItemDatabase.instance[id].icon;
	}

	public void InitEntity(int id){
		myItem = id;
		isEntity = true;
        newImage.gameObject.SetActive(true);
        countText.gameObject.SetActive(false);
        itemImage.sprite = EntityDatabase.instance[id].icon;
	}

    /// <summary>
    /// Capacity-gain variant: it uses an entity icon, hides the new badge and shows the gain, so
    /// count 3 gives "+3".
    /// </summary>
    public void Init(int id, int count)
    {
        myItem = id;
        isEntity = true;
        newImage.gameObject.SetActive(false);
        countText.gameObject.SetActive(true);
        itemImage.sprite = EntityDatabase.instance[id].icon;
        countText.text = "+" + count;
    }

    bool IconScale
	{
		get { return itemImage.transform.localScale != Vector3.one; }
		set {
			var itemTween = itemImage.GetComponent<TweenScale>();
			// Growing tweens from 1 to 1.2 over 0.15 s; shrinking tweens from 1.3 back to 1.
			itemTween.from = value ? Vector3.one : Vector3.one * 1.3f;
			itemTween.to = value ? Vector3.one * 1.2f : Vector3.one;
			itemTween.duration = 0.15f;
			itemTween.ResetToBeginning();
			itemTween.PlayForward();
			if (value)
			{
				GUIElement<WindowBase>.OnClosed += UiQuestHintOnOnClosed;
			}
			else
			{
				GUIElement<WindowBase>.OnClosed -= UiQuestHintOnOnClosed;
			}
		}
	}

	private void UiQuestHintOnOnClosed(WindowBase obj)
	{
		IconScale = false;
	}
}
