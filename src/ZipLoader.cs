/*
 * Packs a profile, a map of named strings, into a password-protected zip and unpacks it again. The
 * bytes go to the server through ServerDataTransfer.makeRequest or to PlayerPrefs as Base64. The
 * password is a fixed prefix, the user id and a semicolon, so the same id has to be given for
 * packing and unpacking. doneNorm reports whether the last load or upload succeeded, loaded holds
 * the unpacked entries, and working is set while a server load runs.
 */
using UnityEngine;
using ICSharpCode.SharpZipLib.Core;
using Pathfinding.Ionic.Zip;
using Pathfinding.Ionic.Zlib;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;
using System.Text;
using Mimenia.SDK.Networking;

public class zipLoader
{
	const float LOADING_TIMEOUT = 10f;

	static readonly String bp = "<ZIP_PASSWORD_PREFIX>";
	
	public bool working = false;
	public bool doneNorm = false;
	
	public Dictionary<string, string> loaded = new Dictionary<string, string>();

	public string errorText = string.Empty;
	
	public zipLoader()
	{
	}

	public bool LoadZip(byte[] pData, string FBID)
	{
		// The bytes are copied into a stream rewound to its start so ZipInputStream reads from the
		// first entry.
		Stream source = new MemoryStream(); 
		BinaryWriter bw = new BinaryWriter (source);
		
		bw.Write(pData);
		bw.Flush();
		
		source.Position = 0;
		source.Seek (0, SeekOrigin.Begin);
		
		ZipInputStream s = new ZipInputStream (source);
		s.Password = (bp + FBID + ";");
		
		ZipEntry entry;
		
		byte[] buf = new byte[4096];
		
		entry = s.GetNextEntry ();
		
		while (entry != null)
		{
			// Each entry's text is stored under its name with every ".txt" removed, replacing an
			// earlier value under that key; loaded is not cleared here, so entries from earlier
			// calls remain.
			string name = entry.FileName;
			Stream streamForWrite = new MemoryStream();
			StreamUtils.Copy(s, streamForWrite, buf);
			
			streamForWrite.Position = 0;
			streamForWrite.Seek (0, SeekOrigin.Begin);
			
			byte[] buffer = new byte[streamForWrite.Length];
			streamForWrite.Read(buffer, 0, (int)streamForWrite.Length);
			String str = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
			loaded[name.Replace(".txt", string.Empty)] = str;
			
			streamForWrite.Dispose();
			
			entry = s.GetNextEntry ();
		}
		source.Dispose();
		// Data that is no zip gives no entries: that is no save.
		return loaded.Count > 0;
	}
	
	
	public IEnumerator save(string baseURL, string pUserID, Dictionary<string, string> pData, MessageArgs pParams)
	{
		// Sent with mode SAVE and the zip in a "file" field; doneNorm becomes true only when the
		// request returns no error.
		doneNorm = false;
		byte[] bytes = getZip(pUserID, pData);
		
		WWWForm form = ServerDataTransfer.makeRequest(ServerModeName.SAVE, pParams);
		form.AddBinaryData("file", bytes);
		WWW www = new WWW(baseURL, form);
		yield return www;
		if(!string.IsNullOrEmpty(www.error))
		{
			errorText = www.error;
		}
		else
		{
			doneNorm = true;
		}
	}
	
	public IEnumerator Load(string pUrl, string FBID)
	{
		float loadingTime = 0;

		working = true;

		// Clearing first means a failed load leaves loaded empty.
		loaded.Clear();
		
		// A random rid value makes each request address differ.
		string url = pUrl + "?rid=" + UnityEngine.Random.value.ToString();
		
		int m = (int)ServerModeName.LOAD;
		
		MessageArgs mes = new MessageArgs();
		
		mes.Add(StoreParamName.PLAYER, FBID);
		
		WWW www = new WWW(url, ServerDataTransfer.makeRequest((ServerModeName)m, mes));
		yield return www;
		// Frame-by-frame wait capped at LOADING_TIMEOUT seconds of summed Time.deltaTime.
		while (!www.isDone && loadingTime < LOADING_TIMEOUT)
		{
			loadingTime += Time.deltaTime;
			yield return new WaitForEndOfFrame ();
		}
		
		doneNorm = false;
		if(!string.IsNullOrEmpty(www.error))
		{
			errorText = www.error;
			
			loaded.Clear();
			working = false;
		}
		else
		{
			// A reply of "-" counts as failure; "+" ends the coroutine with doneNorm false and
			// working still true; any other reply is unzipped.
			if(www.text == "-")
			{
				errorText = www.error;
				
				loaded.Clear();
				working = false;
			}
			else if(www.text == "+")
			{
				yield break;
			}
			else
			{
				doneNorm = LoadZip(www.bytes, FBID);
				working = false;
			}
		}
	}
	
	public byte[] getZip(string fbID, Dictionary<string, string> pData)
	{
		MemoryStream s = new MemoryStream();
		ZipOutputStream zipStream = new ZipOutputStream (s);
		
		zipStream.CompressionLevel = CompressionLevel.Level3;
		zipStream.EnableZip64 = Zip64Option.Never;
		zipStream.Password = (bp + fbID + ";");
		
		// One entry per key, with null values written as empty entries.
		foreach (KeyValuePair<string,string> pair in pData)
		{
			zipStream.PutNextEntry (pair.Key);
			
			MemoryStream file = new MemoryStream();
			byte[] buf = Encoding.UTF8.GetBytes(pair.Value == null ? string.Empty : pair.Value);
			file.Write(buf, 0, buf.Length);
			
			file.Position = 0;
			
			StreamUtils.Copy(file, zipStream, new byte[4096]);
			file.Close();
		}
		
		// An extra "_fix" entry holding "fix" is always added, so even an empty profile unzips to
		// one entry under the key "_fix" and LoadZip returns true.
		zipStream.PutNextEntry("_fix");
		MemoryStream fileFixes = new MemoryStream();
		byte[] b_f = Encoding.UTF8.GetBytes("fix");
		fileFixes.Write(b_f, 0, b_f.Length);
		fileFixes.Position = 0;
		StreamUtils.Copy(fileFixes, zipStream, new byte[4096]);
		fileFixes.Close();
		
		s.Position = 0;
		
		BinaryReader r = new BinaryReader (s);
		byte[] bytes = r.ReadBytes ((int)s.Length);
		
		zipStream.Close();
		s.Close();
		
		return bytes;
	}
	
	public void saveToPref(string fbID, Dictionary<string, string> pData, string _key = "data")
	{
		byte[] bytes = getZip(fbID, pData);			
		// Stored as Base64 text because PlayerPrefs holds strings.
		PlayerPrefs.SetString (_key, Convert.ToBase64String (bytes));
	}
	
	public Dictionary<string, string> loadFromPref(string fbID, string _key = "data")
	{
		if(PlayerPrefs.HasKey(_key))
		{
			string zippedProfileString = PlayerPrefs.GetString(_key);
			byte[] data;
			// If the standard Base64 decoder throws, Exyll.Base64Encoder is tried on the same
			// text.
			try
			{
				data = Convert.FromBase64String (zippedProfileString);
			}
			catch
			{
				data = Exyll.Base64Encoder.FromBase64String(zippedProfileString);
			}
			
			// loaded is not cleared first on this path, so keys from an earlier load on the same
			// instance stay.
			doneNorm = LoadZip(data, fbID);
			
			working = false;
		}
		else
		{
			loaded.Clear();
			doneNorm = false;
			working = false;
		}

		// Returns the instance's own loaded dictionary, which is empty when the key is missing.
		return loaded;
	}

}
