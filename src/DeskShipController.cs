/*
 * Shows the current player's active boat quests on a set of box slots, a countdown while the boat
 * is away, and a particle puff on a full load. OnEnable caches the boat quest manager from the
 * current player and subscribes to its send, return, reward and full-load events. Refresh
 * re-initialises the boxes and the countdown, and Load then calls each box's Load half a second
 * apart.
 */
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DeskShipController:MonoBehaviour
{
	[TypeSerialisedFilter(typeof(QuestManagerBasic))]
	public TypeSerialized ManagerType;

	public static DeskShipController Instance;

	public Text TimeText;
	QuestManagerBoat QuestManager;
	public BoatBoxes[] boatBoxes = new BoatBoxes[3];
		
	void Refresh()
	{
		InitBoxes();

		// A positive ReturnTime means the boat is away, so the boxes are hidden and the countdown
		// coroutine is started.
		if(QuestManager.ReturnTime > 0)
		{
			HideBoxes();
			StopCoroutine(SetTime());
			StartCoroutine(SetTime());
		}
		else
			TimeText.text = string.Empty;
	}

	IEnumerator SetTime()
	{
		WaitForSeconds sec = new WaitForSeconds(1);
		while(QuestManager.ReturnTime>0)
		{
			// ReturnTime is measured against Clocks.time, so it holds an absolute clock value:
			// with ReturnTime 1000 and time 940 the text shows 60 seconds.
			TimeText.text = Clocks.SecToTime(QuestManager.ReturnTime-Clocks.time);
			yield return sec;
		}
		TimeText.text = string.Empty;
	}
		
	void OnEnable()
	{
		Instance = this;
		QuestManager = (QuestManagerBoat)Player.Current.GetComponent(ManagerType);
		QuestManager.OnBoatReturned+=Refresh;
		// Load is added after Refresh, and a delegate runs its handlers in subscription order, so
		// the boxes are initialised before they are loaded.
		QuestManager.OnBoatReturned+=Load;
		QuestManager.OnBoatSend+=Refresh;
		QuestManager.OnGotReward+=Refresh;
		QuestManager.OnGotReward+=Load;
		QuestManager.onFullLoad+=OnFullLoad;
		Refresh();
	}

	void OnFullLoad()
	{
		SpawnPool pool = PoolManager.Pools["particles"];
		Transform puff = pool.Spawn("MegaPuff");
		puff.transform.position = this.transform.position;
		foreach(ParticleSystem p in puff.GetComponentsInChildren<ParticleSystem>(true))p.Play();
		pool.Despawn(puff,4);
	}

	void OnDisable()
	{
		QuestManager.OnBoatSend-=Refresh;
		QuestManager.OnBoatReturned-=Refresh;
		QuestManager.OnBoatReturned-=Load;
		QuestManager.OnGotReward-=Refresh;
		QuestManager.OnGotReward-=Load;
		QuestManager.onFullLoad-=OnFullLoad;
	}

	public void BoatBoxInit()
	{
		if(!Boat.instance.available)
		{
			Boat.instance.SetTraningPath();
		}
		InitBoxes();
		Load();
	}

	void Load()
	{
		if(QuestManager.appearLevel>Player.Current.level)
			return;
		
		if(!Player.Current.BoatQuests.HaveCompleteQuest && Player.Current.BoatQuests.BonusList.Count>0)
			return;
		
		StopCoroutine(LoadBoxes());
		StartCoroutine(LoadBoxes());
	}

	IEnumerator LoadBoxes()
	{
		// The box count caps the loop: five active quests and three boxes give max 3.
		int max = Player.Current.BoatQuests.ActiveQuests.Count>boatBoxes.Length ? boatBoxes.Length : Player.Current.BoatQuests.ActiveQuests.Count;

		for(int i=0;i<max;i++)	
		{
			boatBoxes[i].Load();
			yield return new WaitForSeconds(0.5f);
		}
	}

	void InitBoxes()
	{
		// Boxes stay hidden below the unlock level, or when the current player is not the active
		// one.
		if(QuestManager.appearLevel>Player.Current.level || Player.Current != Player.Active)
		{
			HideBoxes();
			return;
		}
		
		if(!Player.Current.BoatQuests.HaveCompleteQuest && Player.Current.BoatQuests.BonusList.Count>0)
		{
			HideBoxes();
			return;
		}
		
		int b = 0;
		var quests = Player.Current.BoatQuests.ActiveQuests;
		foreach(BoatBoxes box in boatBoxes)
		{
			QuestInfo qi = b < quests.Count ? quests[b] : null;
			box.Init(qi);
			b++;
		}		
	}

	public void HideBoxes()
	{
		foreach(BoatBoxes box in boatBoxes)
		{
			box.Hide();
		}
	}
}
