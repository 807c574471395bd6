/*
 * Shows a status sprite for each active-quest slot on a desk and redraws it when the quest manager
 * updates or the player's items change. OnEnable finds the manager on the current player by the
 * serialized type, subscribes and draws once; OnDisable unsubscribes from that same instance.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Quests;

public class DeskController:MonoBehaviour
{
	[TypeSerialisedFilter(typeof(QuestManagerBasic))]
	public TypeSerialized ManagerType;
	public Sprite IconActive;
	public Sprite IconReady;
	public Sprite IconComplete;


	public SpriteRenderer[] Icons;

	QuestManagerBasic QuestManager;

	void Refresh()
	{
		for(int i=0;i<Icons.Length;i++)
		{
			QuestInfo qi = QuestManager.ActiveQuests.Get(i);
			// A slot goes blank if quests are hidden, the slot is empty, the quest has no tasks,
			// or its time is still ahead of the clock.
			if(!QuestManager.hideQuests && qi != null && (qi.state ==  QuestState.Active || qi.state == QuestState.Complete) && qi.tasks.Count > 0 && qi.time <= Mimenia.SDK.Tools.Clocks.time)
			{
				if(qi.state == QuestState.Complete)
					Icons[i].sprite = IconComplete;
				else
					Icons[i].sprite = qi.ready ? IconReady : IconActive;
			}
			else
				Icons[i].sprite = null;
		}
	}
		
	void OnEnable()
	{
		QuestManager = (QuestManagerBasic)Player.Current.GetComponent(ManagerType); 
		QuestManager.OnUpdate+=Refresh;
		QuestManager.Player.Items.ItemsUpdatedEvent+=OnItems;
		Refresh();
	}
		
	void OnDisable()
	{
		QuestManager.OnUpdate-=Refresh;
		QuestManager.Player.Items.ItemsUpdatedEvent-=OnItems;
	}
		
	void OnItems(int _pId, int _pCount, Mimenia.SDK.Plugins.StatisticTag pStatisticTag)
	{
		Refresh();
	}
}
