/*
 * Static helpers for the profile server: they build signed form requests, run zipLoader coroutines
 * and keep the last loaded profile in a cache keyed by user id. Coroutines run on a MonoBase
 * object created on first use, since static code has no MonoBehaviour of its own. Loads from the
 * server or from PlayerPrefs replace the cache on success and empty it on failure, and the getters
 * return data only for the user id loaded last.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Networking
{
	public class MessageArgs : Dictionary<StoreParamName, string>
	{
		public MessageArgs()
		{
		}
	}
	
	
	public class ServerDataTransfer
	{
		/// <summary>
		/// GetCachedString hands out this same dictionary, so clearing it after a failed load also
		/// empties any reference callers hold.
		/// </summary>
		public static Dictionary<string, string> lastLoadedData;
		public static string lastUID = string.Empty;
		
		static MonoBehaviour _coroutiner;
		static MonoBehaviour Coroutiner
		{
			get
			{
				if(_coroutiner == null)
				{
					GameObject go = new GameObject();
					_coroutiner = go.AddComponent<MonoBase>();
					// This name is also part of the hashing key in makeRequest, so renaming the
					// object changes every request signature.
					_coroutiner.name = "ServerDataTransfers";
				}
				return _coroutiner;
			}
		}
		
		public static bool isOnline
		{
			get {
				 // Only ConnectionTesterStatus.Error counts as offline; statuses still being
				 // determined count as online.
				 var r = Network.TestConnection(false);
				return r != ConnectionTesterStatus.Error; }
		}

		public static string profileURI = string.Empty;
		
		
		public static string UIDatServer
		{
			get {
				if(SocialManager.player != null && !string.IsNullOrEmpty(SocialManager.player.id))
				return SocialManager.player.id;
				else
					return string.Empty;
			}
		}

		public static WWWForm makeRequest(ServerModeName pMode, MessageArgs pParams)
		{
			string md = pMode.ToString();
			// Adds LEVEL to the caller's own MessageArgs when missing, so that object carries it
			// afterward.
			if(!pParams.ContainsKey(StoreParamName.LEVEL))
				pParams.Add(StoreParamName.LEVEL, Player.Current.level.ToString());

			// The hash input is the mode name followed by the values in StoreParamName declaration
			// order, not dictionary order.
			foreach (StoreParamName param in Enum.GetValues(typeof(StoreParamName))) {
				if(pParams.ContainsKey(param))
				{
					md += pParams[param];
				}
			}
			
			md = StringUtils.Md5Sum(md, Coroutiner.name + ServerConfig.Sole);
			
			WWWForm form = new WWWForm();
			foreach (KeyValuePair<StoreParamName, string> pair in pParams)
			{
				form.AddField(pair.Key.ToString(), pair.Value);
			}
			form.AddField("mode", pMode.ToString());
			
			form.AddField("code", md);
			
			return form;
		}

		public static string getCachedString(string pUserID, string pKey)
		{
			// A user id other than the last loaded one gives an empty string, as does a missing
			// key or an empty cache.
			if(pUserID != lastUID)
				return string.Empty;
			
			if(lastLoadedData == null || !lastLoadedData.ContainsKey(pKey))
				return string.Empty;
			return lastLoadedData[pKey];
		}
		
		public static Dictionary<string, string> GetCachedString(string pUserID)
		{
			// Returns the live cache itself, or null for a different user.
			if(pUserID != lastUID)
				return null;

			return lastLoadedData;
		}
		
		public static IEnumerator getDataFromServer(string userId)
		{
			zipLoader z = new zipLoader();
			// Waits until the download and unzip finish before reading the result.
			yield return Coroutiner.StartCoroutine(z.Load(ServerConfig.uServer + ServerConfig.uProfile, userId));

			// A failed load also forgets the user id and clears the cache in place.
			if(z.doneNorm)
			{
				lastLoadedData = z.loaded;
				lastUID = userId;
			}
			else
			{
				lastUID = string.Empty;
				if(lastLoadedData != null)
				{
				    lastLoadedData.Clear ();
				}
			}
		}

		public static bool getDataFromPref(string userId, string _key = "data")
		{
			zipLoader z = new zipLoader();
			// Synchronous counterpart of getDataFromServer, reading the zipped profile saved under
			// _key in PlayerPrefs.
			z.loadFromPref (userId, _key);
			if(z.doneNorm)
			{
				lastLoadedData = z.loaded;
				lastUID = userId;
				return true;
			}
			else
			{
				lastUID = string.Empty;
				if(lastLoadedData != null)
				    lastLoadedData.Clear ();
				return false;
			}
		}
		

		public static IEnumerator SaveDataOnServer(string userId, Dictionary<string, string> profileData, MessageArgs pParams)
		{
			zipLoader z = new zipLoader();
			// The upload's outcome stays inside the zipLoader and is not reported back.
			yield return Coroutiner.StartCoroutine(z.save(ServerConfig.uServer + ServerConfig.uProfile, userId, profileData, pParams));
		}

		public static void SaveDataOnPref(string userID, Dictionary<string, string> profileData, string _key = "data")
		{
			zipLoader z = new zipLoader();
			z.saveToPref (userID, profileData, _key);
		}
		
		public static IEnumerator Drop(string pUserId)
		{
			// Deletes every PlayerPrefs key, not only the profile, then asks the server to remove
			// the player and quits after the response whether or not it failed.
			PlayerPrefs.DeleteAll();
			string url = ServerConfig.uServer + ServerConfig.uProfile;
			int m = (int)ServerModeName.KILL;
			MessageArgs mes = new MessageArgs();
			mes.Add(StoreParamName.PLAYER, pUserId);
			
			WWW www = new WWW(url, ServerDataTransfer.makeRequest((ServerModeName)m, mes));
			
			yield return www;
			Application.Quit();
		}
		
		public static IEnumerator askProfileURI(string pUserId)
		{
			int m = (int)ServerModeName.GETLINK;
			MessageArgs mes = new MessageArgs();
			mes.Add(StoreParamName.PLAYER, pUserId);
			
			WWWForm form = ServerDataTransfer.makeRequest((ServerModeName)m, mes);
			
			WWW www = new WWW(ServerConfig.uServer + ServerConfig.uProfile, form);
			
			yield return www;
			// profileURI becomes empty on any error or empty reply, so callers should read it
			// after this coroutine ends.
			if(string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
			{
				profileURI = www.text;
			}
			else
				profileURI = string.Empty;
		}
	}
}
