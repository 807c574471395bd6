/*
 * One wheel sector showing a prize icon and its multiplied count. When a collision with it ends,
 * it becomes the shared LastCollided sector, whose item the roulette awards.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIRouletteSector : MonoBehaviour {
	
	public Image icon;
	public Text text;
	public static UIRouletteSector LastCollided;
	public Item myItem;
    void OnCollisionExit2D(Collision2D pCollision) {
        if (LastCollided != null)
            LastCollided.Colorize(Color.white);
        LastCollided = this;
        Colorize(Color.green);
	}
	
    void Colorize(Color pColor) {
	}
	
    public void Init(Item newItem) {
		myItem = newItem;
		icon.sprite = myItem.Data.icon;
		text.text = Polo.GetMuxCount(myItem).ToString();
    }
}
