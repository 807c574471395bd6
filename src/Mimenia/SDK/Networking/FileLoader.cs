/*
 * Keeps a list of LoadedFile entries whose copies live under the app's persistent data folder,
 * downloads the ones missing on disk, and converts the list to JSON and back. getFile and
 * Deserialize fill the list. UpdateFiles gathers every file without a disk copy into needUpdate
 * and hands them one at a time to the loader coroutine. The loader's callback, WhenLoaded, starts
 * the next download and rescans once the queue runs dry. Coroutines run on the MonoBehaviour
 * passed in, and Serialize keeps its JSON cached until a method that alters the list sets the
 * changed flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.IO;
using Prime31;

namespace Mimenia.SDK.Networking
{
	public class FileLoader : Mimenia.ISerializable<String>
	{
		MonoBehaviour owner;

		readonly string baseFolder = "/Loaded/";
		string folder = string.Empty;

		public List<LoadedFile> files = new List<LoadedFile>();
		
		List<LoadedFile> needUpdate;


		Action<bool> _isDone;

		string serverURL = string.Empty;
		
		public FileLoader(string pFolder, MonoBehaviour pOwner, string pServerURL)
		{
			owner = pOwner;
			
			if(!string.IsNullOrEmpty(pFolder))
				folder = pFolder;

			serverURL = pServerURL;
		}

		public string basePath
		{
			// Example: with pFolder "img" this is persistentDataPath + "/Loaded/img"; a null or
			// empty pFolder leaves it at persistentDataPath + "/Loaded/".
			get { return Application.persistentDataPath + baseFolder + folder; }
		}

		/// <summary>
		/// Matches on both name and type, so one name can exist once per type; a miss appends a new
		/// entry that has nothing on disk yet and marks the JSON cache stale.
		/// </summary>
		public LoadedFile getFile(string pName, FileType pType = FileType.PICTURE)
		{
			foreach (LoadedFile file in files) {
				if(file.type == pType && file.name == pName)
					return file;
			}
			LoadedFile rFile = LoadedFile.Create(pName, basePath, pType);
			files.Add(rFile);

			changed = true;

			return rFile;	
		}

		void addFile(JsonObject data)
		{
			LoadedFile rFile = LoadedFile.Create(string.Empty, basePath, FileType.NONE);
			rFile.Deserialize(data);
			files.Add(rFile);

			changed = true;
		}

		public void DownloadFile(LoadedFile pFile, Action<bool> loaded = null)
		{
			owner.StartCoroutine(loader(pFile, loaded));
		}

		public void UpdateFiles(Action<bool> pIsDone = null)
		{
			// A null argument keeps the callback stored by an earlier call, which matters because
			// the rescan from WhenLoaded passes none.
			if(pIsDone != null)
				_isDone = pIsDone;

			foreach (LoadedFile file in files) {
				if(!file.loaded)
				{
					// needUpdate is drained only by WhenLoaded, so calling this while a queue is
					// still running appends unloaded files again, possibly as duplicates.
					if(needUpdate == null)
						needUpdate = new List<LoadedFile>();
					needUpdate.Add(file);
				}
			}

			if(needUpdate != null && needUpdate.Count > 0)
				WhenLoaded(true);

			// The stored callback runs on this call and again on every rescan, so it can fire more
			// than once per update cycle.
			if(_isDone != null)
				_isDone(needUpdate == null || needUpdate.Count < 1);
		}

		void WhenLoaded(bool isLoaded)
		{
			// Each callback takes the head of the queue, and the previous result only picks the
			// waitTime argument for the next download. On an empty queue UpdateFiles rescans, so
			// files whose download failed stay missing on disk and are queued again until all of
			// them exist.
			if(needUpdate.Count > 0)
			{
				LoadedFile lFile = needUpdate[0];

				needUpdate.Remove(lFile);

				if(isLoaded)
					owner.StartCoroutine(loader(lFile, WhenLoaded, 1));
				else
					owner.StartCoroutine(loader(lFile, WhenLoaded, ServerConfig.REPEAT_TIMEOUT));
				
			}
			else
			{
				UpdateFiles();
			}
		}

		IEnumerator loader(LoadedFile pFile, Action<bool> loaded = null, float waitTime = 0)
		{
			float loadingTime = 0;
			// An empty url becomes serverURL plus fileName, and a url without "http" is taken as
			// relative to serverURL; for example "a/b.png" becomes serverURL + "a/b.png".
			string pURL = pFile.url;
			if(string.IsNullOrEmpty(pURL))
			{
				pURL = serverURL + pFile.fileName;
			}
			else if(!pURL.Contains("http"))
			{
				pURL = serverURL + pURL;
			}
			
			
			// Appends a rand parameter holding the current tick count so each request address
			// differs, using "&" when a query string already exists.
			if(pURL.Contains("?"))
				pURL = pURL + "&rand=" + DateTime.Now.Ticks;
			else
				pURL = pURL + "?rand=" + DateTime.Now.Ticks;

			
			WWW www = new WWW(pURL);
			
			yield return www;
			
			// Polls in half-second steps up to ServerConfig.LOADING_TIMEOUT, stopping early on an
			// error.
			while (!www.isDone && loadingTime < ServerConfig.LOADING_TIMEOUT && string.IsNullOrEmpty(www.error))
			{
				loadingTime += 0.5f;
				yield return new WaitForSeconds(0.5f);
			}
			
			// On error the false result is reported after five seconds; on success the setters
			// below write the data to fullPath, which is what makes loaded true.
			if(!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError (www.error);
				yield return new WaitForSeconds (5);
				if(loaded != null)
					loaded(false);
			}
			else
			{
				if(pFile.type == FileType.PICTURE)
				{
					pFile.asTexture = www.texture;
					
				}
				else
				{
					pFile.asString = www.text;
				}
				
				if(loaded != null)
					loaded(true);
			}			
		}
		
		

		/// <summary>
		/// Sets the flag DelNonActual checks; every entry still false when DelNonActual runs is
		/// deleted.
		/// </summary>
		public void Actualize(bool pActual)
		{
			foreach (LoadedFile file in files) {
				file.fileActual = pActual;
			}
		}
		public void DelNonActual()
		{
			// Removals are collected first because a List cannot change while foreach enumerates
			// it.
			List<LoadedFile> toDel = new List<LoadedFile>();
			foreach (LoadedFile file in files) {
				if(!file.fileActual)
				{
					file.Clear();
					toDel.Add(file);
				}
			}
			
			foreach (LoadedFile file in toDel) {
				files.Remove(file);
				// Entries are ScriptableObjects, so Destroy frees the Unity object once it has
				// left the list.
				UnityEngine.Object.Destroy(file);
				changed = true;
			}
		}

		bool changed = true;
		string serialized = string.Empty;
		
		public string Serialize ()
		{
			// changed starts true; afterwards only getFile, addFile and DelNonActual set it.
			if(changed || string.IsNullOrEmpty(serialized))
			{
				JsonArray _data = new JsonArray();
			
				foreach (LoadedFile file in files) {
					_data.Add(file.Serialize());
				}
				serialized = Json.encode(_data);
				changed = false;
			}
			return serialized;
		}
		
		public void Deserialize (String _data)
		{
			// Null or empty input is ignored, null rows are skipped, and rows are appended without
			// checking for an existing entry of the same name.
			if(!string.IsNullOrEmpty(_data))
			{
				JsonArray array = (JsonArray)Json.decode(_data);
				foreach (var row in array)
				{
					if(row != null)
						addFile((JsonObject)row);
				}
			}
		}
	}
}
