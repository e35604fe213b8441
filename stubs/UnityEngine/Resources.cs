// Stand-in for Unity's engine API: Resources.Load, reading assets from <dataPath>/Resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		/// <summary>
		/// Loads the asset at &lt;dataPath&gt;/Resources/&lt;path&gt;, whose file may have any extension:
		/// a TextAsset holds the file's text, a ScriptableObject type gives a new instance with its default
		/// field values, a Texture a blank texture. Null when no such file exists or the type can't be made
		/// from it. The same object is returned again for the same path and type.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = FindFile(path);
			if (file == null)
			{
				return null;
			}
			string key = systemTypeInstance.FullName + "|" + file;
			Object loaded;
			lock (s_loaded)
			{
				if (s_loaded.TryGetValue(key, out loaded) && loaded)
				{
					return loaded;
				}
			}
			loaded = Create(file, systemTypeInstance);
			if (loaded == null)
			{
				return null;
			}
			loaded.name = Path.GetFileName(path);
			lock (s_loaded)
			{
				s_loaded[key] = loaded;
			}
			return loaded;
		}

		internal static void Clear()
		{
			lock (s_loaded)
			{
				s_loaded.Clear();
			}
		}

		private static Object Create(string file, Type type)
		{
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				return new TextAsset(File.ReadAllBytes(file));
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				return ScriptableObject.CreateInstance(type);
			}
			if (type.IsAssignableFrom(typeof(Texture2D)))
			{
				return new Texture2D(2, 2);
			}
			if (type == typeof(Font))
			{
				return new Font();
			}
			return null;
		}

		// The file named exactly as the path's last part, or that name plus one extension.
		private static string FindFile(string path)
		{
			string full = Path.Combine(Application.dataPath + "/Resources", path);
			string folder = Path.GetDirectoryName(full);
			string name = Path.GetFileName(full);
			if (!Directory.Exists(folder) || name.Length == 0)
			{
				return null;
			}
			if (File.Exists(full))
			{
				return full;
			}
			string[] matches = Directory.GetFiles(folder, name + ".*");
			Array.Sort(matches, StringComparer.Ordinal);
			foreach (string match in matches)
			{
				if (Path.GetFileNameWithoutExtension(match) == name && !match.EndsWith(".meta"))
				{
					return match;
				}
			}
			return null;
		}
	}
}
