using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
	public enum FileType
	{
		SETTINGS,
		PICTURE
	}

	public enum FileParam
	{
		CAPTION,
		PERCENT,
		INSTALL_TIME
	}

	/// <summary>
	/// A file the server lists: where it comes from, its checksum and parameters, and its content
	/// once downloaded, cached on the device.
	/// </summary>
	public class LoadedFile
	{
		public string name;
		public FileType type;
		public string check;
		public string url;
		public string link;

		/// <summary>
		/// Listed by the server's last answer.
		/// </summary>
		public bool fileActual = true;

		private readonly Dictionary<FileParam, string> values = new Dictionary<FileParam, string>();
		private readonly string cachePath;
		private byte[] content;
		private Texture2D texture;

		public LoadedFile(string _name, FileType _type, string _cacheFolder)
		{
			name = _name;
			type = _type;
			cachePath = Path.Combine(_cacheFolder, _name);
		}

		public bool loaded
		{
			get { return content != null || File.Exists(cachePath); }
		}

		private byte[] Content
		{
			get { return content ?? (content = File.Exists(cachePath) ? File.ReadAllBytes(cachePath) : null); }
		}

		public string asString
		{
			get { return Content != null ? Encoding.UTF8.GetString(Content) : string.Empty; }
			set { Store(Encoding.UTF8.GetBytes(value ?? string.Empty)); }
		}

		/// <summary>
		/// The picture, or null while it is not downloaded.
		/// </summary>
		public Texture2D asTexture
		{
			get
			{
				if (texture == null && loaded)
					texture = new Texture2D(1, 1) {name = name};
				return texture;
			}
		}

		public void Store(byte[] _content)
		{
			content = _content;
			texture = null;
			Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
			File.WriteAllBytes(cachePath, _content);
		}

		/// <summary>
		/// Forgets the content, so it downloads again.
		/// </summary>
		public void Clear()
		{
			content = null;
			texture = null;
			if (File.Exists(cachePath))
				File.Delete(cachePath);
		}

		public void SetValue(FileParam _param, string _value)
		{
			values[_param] = _value;
		}

		/// <summary>
		/// 0 when the value is missing or not a number.
		/// </summary>
		public int GetIntValue(FileParam _param)
		{
			string value;
			int result;
			return values.TryGetValue(_param, out value) && int.TryParse(value, out result) ? result : 0;
		}

		public JsonObject Serialize()
		{
			var data = new JsonObject();
			data["t"] = (int) type;
			data["c"] = check;
			data["u"] = url;
			data["l"] = link;
			var parameters = new JsonObject();
			foreach (var value in values)
				parameters[value.Key.ToString()] = value.Value;
			data["p"] = parameters;
			return data;
		}

		public void Deserialize(JsonObject _data)
		{
			check = JSONHelper.Get(_data, "c", (string) null);
			url = JSONHelper.Get(_data, "u", (string) null);
			link = JSONHelper.Get(_data, "l", (string) null);
			var parameters = JSONHelper.Get(_data, "p", (JsonObject) null);
			if (parameters != null)
				foreach (var value in parameters)
					values[(FileParam) System.Enum.Parse(typeof(FileParam), value.Key)] = value.Value as string;
		}
	}
}
