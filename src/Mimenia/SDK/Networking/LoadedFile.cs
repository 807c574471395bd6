/*
 * Describes one downloadable file and caches its contents, mirroring them to a file under
 * basePath. All metadata (type, size, link, url, check value) lives as strings in _params, read
 * through GetValue and GetIntValue, so serializing only has to walk that dictionary. The disk
 * location comes from basePath and the check value; asTexture and asString read it lazily and
 * write it when set. Instances are ScriptableObjects made through Create, which sets the name,
 * folder and type.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Prime31;

namespace Mimenia.SDK.Networking
{
	[Serializable]
	public class LoadedFile : ScriptableObject, Mimenia.ISerializable<Prime31.JsonObject>
	{
		public string name;
		
		string _string;
		Texture2D _texture;

		string basePath;
		string _fname;

		Dictionary<FileParam, string> _params = new Dictionary<FileParam, string>();
		public bool fileActual = true;
		
		public LoadedFile()
		{
		}
		
		
		public string GetValue(FileParam pParamType)
		{
			if(_params.ContainsKey(pParamType))
				return _params[pParamType];
			else return string.Empty;
		}
		
		
		/// <summary>
		/// Missing keys and text int.TryParse rejects both give 0, so type falls back to the
		/// FileType with value 0 and width and height to 0.
		/// </summary>
		public int GetIntValue(FileParam pParamType)
		{
			if(_params.ContainsKey(pParamType))
			{
				int v = 0;
				int.TryParse(_params[pParamType], out v);
				return v;
			}
			else return 0;
		}
		
		public void SetValue(FileParam pParamType, string pValue)
		{
			// A null or empty value removes an existing key, but when the key is absent that value
			// is stored, so an empty entry can still end up in _params and be serialized.
			if(string.IsNullOrEmpty(pValue) && _params.ContainsKey(pParamType))
			{
				_params.Remove(pParamType);
			}
			else _params[pParamType] = pValue;
		}
		
		public void SetValue(FileParam pParamType, int pValue)
		{
			// Numbers are kept as decimal text, so 0 is stored as "0" rather than removing the
			// key.
			SetValue(pParamType, pValue.ToString());
		}
		
		
		
		public FileType type
		{
			get { 
				return (FileType)GetIntValue(FileParam.FILETYPE);
			}
			set { SetValue(FileParam.FILETYPE, (int)value); }
		}
		
		public string check
		{
			get { 
				return GetValue(FileParam.CHECK);
			}
			set { SetValue(FileParam.CHECK, value); }
		}
		
		public string link
		{
			get { return GetValue(FileParam.LINK); }
			set { SetValue(FileParam.LINK, value); }
		}
		
		public string url
		{
			get { return GetValue(FileParam.URL); }
			set { SetValue(FileParam.URL, value); }
		}
		public int width
		{
			get { return GetIntValue(FileParam.WIDTH); }
			set { SetValue(FileParam.WIDTH, value); }
		}
		public int height
		{
			get { return GetIntValue(FileParam.HEIGHT); }
			set { SetValue(FileParam.HEIGHT, value); }
		}
		
		
		public string resourcePath
		{
			// With an empty check value this ends in "/", and fullPath becomes basePath + "/.png"
			// or basePath + "/.txt".
			get { return  basePath + "/" + checkName; }
		}
		
		/// <summary>
		/// Uses the check value as a relative name when its full path resolves strictly inside
		/// basePath; otherwise slashes and backslashes become underscores, and a name made only of
		/// dots has its dots turned into underscores. Example: "../x" resolves outside and gives
		/// ".._x"; ".." gives "__".
		/// </summary>
		private string checkName
		{
			get {
				string c = check;
				if(string.IsNullOrEmpty(c))
					return c;
				string root = Path.GetFullPath(basePath + "/");
				string full = Path.GetFullPath(basePath + "/" + c);
				if(full.Length > root.Length && full.StartsWith(root, StringComparison.Ordinal))
					return c;
				string flat = c.Replace('/', '_').Replace('\\', '_');
				if(flat.Trim('.').Length == 0)
					flat = flat.Replace('.', '_');
				return flat;
			}
		}
		
		
		
		public string fullPath
		{
			get { 
				return  resourcePath + (type == FileType.PICTURE ? ".png" : ".txt"); 
			}
		}
		
		
		/// <summary>
		/// FileLoader builds the download address from this when url is empty; it defaults to name
		/// plus the type's extension unless set explicitly.
		/// </summary>
		public string fileName
		{
			get {  
				if(string.IsNullOrEmpty(_fname))
					return name + (type == FileType.PICTURE ? ".png" : ".txt");
				return _fname; 
			}
			set { _fname = value; }
		}
		
		
		
		public static LoadedFile Create(string pName, string pFolder, FileType pType)
		{
			// Unity tracks ScriptableObjects only when they come from CreateInstance rather than
			// new.
			LoadedFile file = ScriptableObject.CreateInstance<LoadedFile>();
			file.name = pName;
			file.basePath = pFolder;
			file.type = pType;
			
			return file;
		}
		
		public void Deserialize (JsonObject _data)
		{
			// Reads the short keys n, t, w, h, l, u and c first; a missing w or h stores 0.
			if(_data.ContainsKey("n"))
			{
				name = _data["n"].ToString();
			}
			
			int type = 0;
			if(_data.ContainsKey("t"))
			{
				int.TryParse(_data["t"].ToString(), out type);
				this.type = (FileType)type;
			}
			
			if(_data.ContainsKey("w"))
			{ SetValue(FileParam.WIDTH, _data["w"].ToString()); }
			else 
				width = 0;
			
			if(_data.ContainsKey("h"))
			{ SetValue(FileParam.HEIGHT, _data["h"].ToString()); }
			else 
				height = 0;
			
			if(_data.ContainsKey("l"))
			{ link = _data["l"].ToString(); }
			
			if(_data.ContainsKey("u"))
			{ url = _data["u"].ToString(); }
			
			if(_data.ContainsKey("c"))
			{ 
				check = _data["c"].ToString();
			}
			
			
			// Then each key "p" plus a FileParam's byte value is read, overriding the short keys;
			// Serialize writes only n and these p keys.
			foreach (FileParam param in Enum.GetValues(typeof(FileParam))) {
				string key = "p" + ((byte)param).ToString();
				if(_data.ContainsKey(key))
				{ 
					SetValue(param, _data[key].ToString()); 
				}
			}
		}
		
		public JsonObject Serialize ()
		{
			JsonObject _data = new JsonObject();
			// Name is left out when empty; everything else comes from _params, including any empty
			// values stored there.
			if(!string.IsNullOrEmpty(name))
			{
				_data.Add("n", name);
			}
			foreach (KeyValuePair<FileParam,string> pair in _params) {
				string key = "p" + ((byte)(pair.Key)).ToString();
				_data.Add(key, pair.Value);
			}
			return _data;
		}
		
		
		
		
		public Texture2D asTexture
		{
			get { 
				// Loads from disk on first access; LoadImage replaces the 2x2 placeholder with the
				// decoded image's size.
				if(_texture == null && type == FileType.PICTURE && File.Exists(fullPath))
				{
					_texture = new Texture2D (2, 2,  TextureFormat.ARGB32, false);
					_texture.LoadImage(File.ReadAllBytes(fullPath));
				}
				return _texture; 
			}
			set {
				_texture = value;
				
				// Width and height follow the texture, or 0 for null; setting null does not delete
				// the file on disk.
				if(_texture != null)
				{
					width = _texture.width;
					height = _texture.height;
				}
				else
				{
					width = 0;
					height = 0;
				}
				
				// Write failures are logged, not thrown, so the texture stays cached while the
				// disk copy is missing or stale.
				try
				{
					if (!Directory.Exists(basePath))
						Directory.CreateDirectory (basePath);
					
					if(_texture != null)
					{
						_texture.Apply();
						File.WriteAllBytes (fullPath, _texture.EncodeToPNG ());
					}
				}
				catch (IOException ex)
				{
					Debug.LogError ("Error writing data! " + ex);
				}
				catch (Exception ex)
				{
					Debug.LogError ("Error: " + ex);
				}
			}
		}
		
		
		public string asString
		{
			get { 
				// Reads the text file only for non-picture types and only while nothing is cached.
				if(string.IsNullOrEmpty(_string) && type != FileType.PICTURE && File.Exists(fullPath))
				{
					if (!Directory.Exists(basePath))
						Directory.CreateDirectory (basePath);
					_string = File.ReadAllText(fullPath);
				}
				return _string; 
			}
			set {
				_string = value; 
				if (!Directory.Exists(basePath))
					Directory.CreateDirectory (basePath);
				
				// An empty value clears the cache but leaves any existing file on disk untouched.
				if(!string.IsNullOrEmpty(_string))
					File.WriteAllText(fullPath, _string);
			}
		}
		
		public bool loaded
		{
			// Depends only on the disk copy, so a cached texture or string that was never written
			// counts as not loaded.
			get { return File.Exists(fullPath); }
		}
		
		public void Clear()
		{
			// The file is deleted first; the setters below then reset both caches and set width
			// and height to 0 without writing anything, since both values are empty.
			if(File.Exists(fullPath))
				File.Delete(fullPath);
			asString = string.Empty;
			asTexture = null;
		}
	}
}
