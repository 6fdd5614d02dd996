// Stands in for BepInEx, the mod loader: the plugin attribute and base class, paths, config files and logging.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
	public class BepInPlugin : Attribute
	{
		public readonly string GUID;

		/// <summary>
		/// Name and Version are dropped in this stub; the BepInEx attribute keeps them.
		/// </summary>
		public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
	}

	public class BaseUnityPlugin : MonoBehaviour
	{
		public readonly Configuration.ConfigFile Config;

		public BaseUnityPlugin() =>
			Config = new(Path.Combine(Paths.ConfigPath, ((BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))).GUID + ".cfg"));
	}

	public static class Paths
	{
		public static string ConfigPath;
	}

	public static class ThreadingHelper
	{
		public static ISynchronizeInvoke SynchronizingObject;
	}
}

namespace BepInEx.Bootstrap
{
	public static class Chainloader
	{
		public static GameObject ManagerObject;
	}
}

namespace BepInEx.Configuration
{
	public abstract class AcceptableValueBase
	{
	}

	public class ConfigDescription
	{
		public string Description;
		public AcceptableValueBase AcceptableValues;
		public object[] Tags;

		public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
		{
			Description = description;
			AcceptableValues = acceptableValues;
			Tags = tags;
		}
	}

	public abstract class ConfigEntryBase
	{
		public ConfigDescription Description;

		internal abstract string Text { get; set; }
	}

	public class ConfigEntry<T> : ConfigEntryBase
	{
		/// <summary>
		/// A plain field here: setting it raises no SettingChanged event and ignores
		/// AcceptableValues, unlike BepInEx's property.
		/// </summary>
		public T Value;

		internal override string Text
		{
			get => TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(Value);
			// Text that fails to convert throws in this stub; BepInEx logs a warning and keeps the
			// old value.
			set => Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
		}
	}

	public class ConfigFile
	{
		private readonly string path;
		private readonly Dictionary<(string Section, string Key), string> values = new();
		private readonly Dictionary<(string Section, string Key), ConfigEntryBase> entries = new();

		public ConfigFile(string path)
		{
			this.path = path;
			Read();
		}

		private void Read()
		{
			values.Clear();
			string section = "";
			foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
			{
				int equals = line.IndexOf('=');
				if (line.StartsWith("["))
					section = line.Trim().Trim('[', ']');
				else if (equals > 0 && !line.StartsWith("#"))
					values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
			}
		}

		/// <summary>
		/// Binding writes nothing to disk here, whereas BepInEx saves the file on each new binding
		/// by default.
		/// </summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
		{
			if (entries.TryGetValue((section, key), out ConfigEntryBase bound))
				return (ConfigEntry<T>)bound;
			ConfigEntry<T> entry = new() { Value = defaultValue, Description = description };
			if (values.TryGetValue((section, key), out string text))
				entry.Text = text;
			entries[(section, key)] = entry;
			return entry;
		}

		public void Reload()
		{
			Read();
			foreach (KeyValuePair<(string Section, string Key), ConfigEntryBase> entry in entries)
				if (values.TryGetValue(entry.Key, out string text))
					entry.Value.Text = text;
		}

		public void Save() => File.WriteAllLines(path, entries.GroupBy(entry => entry.Key.Section).SelectMany(section =>
			section.SelectMany(entry => new[] { $"## {entry.Value.Description.Description}", $"{entry.Key.Key} = {entry.Value.Text}", "" })
				.Prepend("").Prepend($"[{section.Key}]")));
	}
}

namespace BepInEx.Logging
{
	public static class Logger
	{
		public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
	}

	public class ManualLogSource
	{
		private readonly string source;

		public ManualLogSource(string sourceName) => source = sourceName;

		public void LogDebug(object data) => Console.WriteLine($"[Debug  :{source}] {data}");

		public void LogError(object data) => Console.WriteLine($"[Error  :{source}] {data}");
	}
}
