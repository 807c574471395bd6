/*
 * Runs a timed in-app special offer. After the player loads or levels up, and once no windows are
 * open, it picks the first configured offer that fits the player's payments, level and cooldown.
 * It then sets an end time and drives the main interface's offer button and countdown. Two static
 * clock values hold all the timing state: offertime ends the running offer and timeout blocks the
 * next one. Update polls them on a throttle, and buying the offered good also stops the offer.
 * Both values are saved under the "offers" key, and Load runs the selection again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Mimenia.SDK.Data;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Gameplay;
using Prime31;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
	public class SpecialOffers : MonoBehaviour
	{
		/// <summary>
		/// Clock value before which no new offer may start, or -1. StopOffer sets it to now plus
		/// Cooldown and StartOffer resets it.
		/// </summary>
		public static long timeout = -1L;
		/// <summary>
		/// Clock value at which the running offer ends, or -1; UISuperOfferInterface reads it for
		/// its countdown.
		/// </summary>
		public static long offertime = -1L;
		OfferType Offer;

		public List<OfferType> offers = new List<OfferType>();

		private void Start ()
		{
			Player.OnLoaded += OnPlayerLoad;
			Player.OnLevelUp += LevelUp;
			PlayerItems.OnGlobalPurchased += OnGlobalPurchased;

			PlayerData.SerializationSubscribe("offers", Save, Load);

			UIMainInterface.MainInterface.SpecialOfferButton.onClick.AddListener(ShowOffer);

			ReFreshUI();
		}

		void OnDestroy ()
		{
			Player.OnLevelUp -= LevelUp;
			Player.OnLoaded -= OnPlayerLoad;
			PlayerItems.OnGlobalPurchased -= OnGlobalPurchased;
			UIMainInterface.MainInterface.SpecialOfferButton.onClick.RemoveAllListeners();
		}

		private void OnGlobalPurchased(VirtualGood pGood)
		{
			if (active && pGood.Equals(Offer.myGood))
			{
				StopOffer();
			}
		}

		private void OnPlayerLoad(Player pPlayer, bool arg2)
		{
			StartCoroutine(DelayedCheck(pPlayer, 15f));
		}

		public void LevelUp (Player pPlayer)
		{
			// Cancels any pending DelayedCheck, so at most one check is waiting.
			StopAllCoroutines();
			StartCoroutine(DelayedCheck(pPlayer, 25f));
		}

		private IEnumerator DelayedCheck(Player pPlayer,float initialDelay)
		{
			yield return new WaitForSeconds(initialDelay);
			// The outer loop checks again after each 1.5 pause, so a window opened during the
			// pause restarts the wait.
			while (GUI.GUIManager.Instanse.AnyWindowsOpened(false, true))
			{
				while (GUI.GUIManager.Instanse.AnyWindowsOpened(false, true))
				{
					yield return null;
				}
				yield return new WaitForSeconds(1.5f);
			}
			RefreshOffers(pPlayer.IsCurrent());
		}

		void ShowOffer ()
		{
			if (active)
				GUI.GUIManager.Instanse.GetWindow<UISuperOfferInterface>().Show(Offer);
			else
				ReFreshUI();
		}

		float _tm = -1f;

		void Update ()
		{
			if (_tm > 0f)
			{
				_tm -= Time.deltaTime;
			}
			else
			{
				if (active)
				{
					_tm = 0.5f;
					// Example: with offertime 4600 the offer stops at Clocks.time 4600; at 4000
					// the label gets 600.
					if (offertime <= Clocks.time)
					{
						StopOffer();
					}
					else
					{
						UIMainInterface.MainInterface.UpdateOfferTime(offertime - Clocks.time);
					}
				}
				else
				{
					if (timeout > 0)
					{
						_tm = 2f;
						RefreshOffers(Player.Current.IsCurrent());
					}
					else
					{
						if (timeout > Clocks.time)
						{
							_tm = Clocks.time - timeout;
						}
						else
						{
							_tm = 1000f;
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts the cooldown. Example: stopping at Clocks.time 4600 with Cooldown 86400 sets
		/// timeout 91000, which blocks active and RefreshOffers until then.
		/// </summary>
		void StopOffer ()
		{
			if (Offer != null)
			{
				offertime = -1;
				
				timeout = Clocks.time + Offer.Cooldown;
				Offer = null;
			}
			ReFreshUI();
			UIMainInterface.MainInterface.RefreshOfferButton(false, 1);
			_tm = 0.5f;
		}


		void RefreshOffers (bool pIsOn)
		{
			if (timeout < Clocks.time && ! active && pIsOn)
			{
				var pays = BankBundles.BuySum;
				var level = Player.Current.level;

				Offer = null;
				// Takes the first offer in list order that passes. With CheckPays set, BuySum must
				// lie within minPays..maxPays inclusive, LevelStart must not exceed the level, and
				// the offer's cooldown must not end before an existing timeout. A rejected entry
				// leaves Offer null. Example: BuySum 50 skips an offer with minPays 100.
				for (int i = 0; i < offers.Count; i++)
				{
					Offer = offers[i];
					if (Offer != null && Offer.CheckPays)
					{
						if (pays < Offer.minPays)
						{
							Offer = null;
							continue;
						}
						else
						{
							if (pays > Offer.maxPays)
							{
								Offer = null;
								continue;
							}
						}
					}
					if (Offer != null && Offer.LevelStart > level)
						Offer = null;
					else if (Offer != null && timeout > 0 && Offer.Cooldown + Clocks.time < timeout)
						Offer = null;
					else if (Offer != null)
						break;
				}
				if (Offer != null)
				{
					StartOffer(Offer);
				}
			}

			ReFreshUI();
			_tm = 0.5f;
		}

		void StartOffer (OfferType pOffer)
		{
			// An offertime still in the future, such as one restored by Load, is kept. Otherwise,
			// e.g. at Clocks.time 1000 with offerTime 3600, the offer ends at 4600.
			if (offertime < Clocks.time)
				offertime = Clocks.time + pOffer.offerTime;
			
			timeout = -1L;
			ReFreshUI();
		}

		void ReFreshUI ()
		{
			if (active)
				UIMainInterface.MainInterface.RefreshOfferButton(active && Player.Current.IsCurrent(), Offer.sale);
			else
				UIMainInterface.MainInterface.RefreshOfferButton(false, 0);
		}

		bool active
		{
			get
			{
				if (Offer == null)
					return false;
				if (offertime < Clocks.time)
					return false;
				if (timeout > Clocks.time)
					return false;
				return true;
			}
		}

		JsonObject Save (Player pPlayer)
		{
			JsonObject pJson = null;
			// Other players save null, and a stamp of -1 leaves its key out.
			if (pPlayer.IsCurrent())
			{
				pJson = new JsonObject();
				if (timeout > 0L)
					pJson.Add ("to", timeout);
				if (offertime > 0L)
					pJson.Add ("ot", offertime);
			}
			return pJson;
		}

		void Load (Player pPlayer, JsonObject _data)
		{
			if (pPlayer.IsCurrent())
			{
				if (_data == null)
				{
					offertime = -1L;
					timeout = -1L;
				}
				else
				{
					if (_data.ContainsKey("ot"))
						offertime = JSONHelper.Get<long>(_data, "ot", 0);
					else
						offertime = -1L;

					if (_data.ContainsKey("to"))
						timeout = JSONHelper.Get<long>(_data, "to", 0);
					else
						timeout = -1L;
				}
				// Offer itself is not stored, so selection runs again and StartOffer keeps a saved
				// future end.
				RefreshOffers(true);
			}
		}
	}
}
