using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
	/// <summary>
	/// The files a server lists under one key: found or made by name, downloaded when missing, and
	/// cached in the device's data folder.
	/// </summary>
	public class FileLoader
	{
		public readonly List<LoadedFile> files = new List<LoadedFile>();

		private readonly MonoBehaviour owner;
		private readonly string server;
		private readonly string cacheFolder;

		public FileLoader(string _key, MonoBehaviour _owner, string _server)
		{
			owner = _owner;
			server = _server;
			cacheFolder = Path.Combine(Application.persistentDataPath, _key);
		}

		public LoadedFile getFile(string _name, FileType _type)
		{
			LoadedFile file = files.Find(f => f.name == _name && f.type == _type);
			if (file == null)
			{
				file = new LoadedFile(_name, _type, cacheFolder);
				files.Add(file);
			}
			return file;
		}

		public void Actualize(bool _actual)
		{
			foreach (var file in files)
				file.fileActual = _actual;
		}

		/// <summary>
		/// Drops the pictures the server no longer lists, with their cache; returns how many.
		/// </summary>
		public int DelNonActual()
		{
			List<LoadedFile> gone = files.FindAll(f => f.type == FileType.PICTURE && !f.fileActual);
			foreach (var file in gone)
			{
				file.Clear();
				files.Remove(file);
			}
			return gone.Count;
		}

		/// <summary>
		/// Downloads each file not yet loaded; _onChange hears false after each one that came and
		/// true at the end.
		/// </summary>
		public void UpdateFiles(Action<bool> _onChange)
		{
			owner.StartCoroutine(Download(_onChange));
		}

		private IEnumerator Download(Action<bool> _onChange)
		{
			foreach (var file in files.ToArray())
			{
				if (file.loaded || string.IsNullOrEmpty(file.url))
					continue;

				// An address without a host is on the server's own.
				var www = new WWW(new Uri(new Uri(server), file.url).ToString(), null);
				yield return www;
				if (!string.IsNullOrEmpty(www.error))
					continue;

				file.Store(www.bytes);
				_onChange(false);
			}
			_onChange(true);
		}

		public JsonObject Serialize()
		{
			var data = new JsonObject();
			foreach (var file in files)
				data[file.name] = file.Serialize();
			return data;
		}

		public void Deserialize(string _json)
		{
			JsonObject data = JsonObject.FromJson(_json);
			if (data == null)
				return;
			foreach (var entry in data)
			{
				var fileData = entry.Value as JsonObject;
				getFile(entry.Key, (FileType) JSONHelper.Get(fileData, "t", 0)).Deserialize(fileData);
			}
		}
	}
}
