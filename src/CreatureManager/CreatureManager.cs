/*
 * Registers creatures as prefabs and, each time a SpawnSystem wakes, gives each one its localized
 * name, its drops and a spawn entry. The constructor records the creature in a static list that
 * the Harmony postfix on SpawnSystem.Awake walks, so creatures must be built, and ZNetScene must
 * be awake for drop lookups, before that. With ConfigurationEnabled, each spawn value is bound in
 * the plugin's config under the prefab's name, so the file can override the value set in code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using ItemManager;
using UnityEngine;

namespace CreatureManager
{
	/// <summary>
	/// Load casts this value to Heightmap.BiomeArea, so each member must carry the game's number.
	/// </summary>
	public enum SpawnArea { Everywhere = Heightmap.BiomeArea.Everything }

	public enum Forest { Yes }

	public enum GlobalKey
	{
		/// <summary>
		/// Load reads this attribute from the configured member to fill m_requiredGlobalKey, so
		/// every member needs one.
		/// </summary>
		[InternalName("")] None
	}

	public enum SpawnTime { Always }

	internal class Creature
	{
		private static readonly List<Creature> creatures = new();
		public readonly GameObject Prefab;
		public Heightmap.Biome Biome;
		public SpawnArea SpecificSpawnArea;
		public Range RequiredAltitude, RequiredOceanDepth, GroupSize;
		public Forest ForestSpawn;
		public GlobalKey RequiredGlobalKey;
		public float SpawnChance, CheckSpawnInterval;
		public SpawnTime SpecificSpawnTime;
		public int Maximum;
		public bool ConfigurationEnabled, CanSpawn;
		public readonly DropList Drops = new();
		private readonly LocalizeKey names = new();

		public Creature(string assetBundleFileName, string prefabName, string folderName = "assets")
		{
			Prefab = PrefabManager.RegisterPrefab(assetBundleFileName, prefabName, folderName);
			Prefab.AddComponent<Character>();
			Prefab.AddComponent<CharacterDrop>();
			creatures.Add(this);
		}

		public LocalizeKey Localize() => names;

		private void Load(SpawnSystem spawnSystem)
		{
			// Texts are keyed by the setter's method name. A selected language with no text falls
			// back to English, and with no English text either the indexer throws
			// KeyNotFoundException.
			Prefab.GetComponent<Character>().m_name = names.texts.TryGetValue(Localization.instance.SelectedLanguage, out string name) ? name : names.texts["English"];
			// DropChance is a percentage, so the default 100 becomes 1. Amounts are truncated, so
			// 1.9 gives 1.
			Prefab.GetComponent<CharacterDrop>().m_drops = Drops.Select(drop => new CharacterDrop.Drop
			{
				m_prefab = ZNetScene.instance.GetPrefab(drop.Key), m_amountMin = (int)drop.Value.Amount.min, m_amountMax = (int)drop.Value.Amount.max,
				m_chance = drop.Value.DropChance / 100
			}).ToList();

			// First throws if this assembly has no BaseUnityPlugin subclass; the plugin instance
			// is taken from the manager object.
			System.Type pluginType = Assembly.GetExecutingAssembly().GetTypes().First(type => type.IsSubclassOf(typeof(BaseUnityPlugin)));
			ConfigFile config = ConfigurationEnabled ? ((BaseUnityPlugin)Chainloader.ManagerObject.GetComponent(pluginType)).Config : null;
			// Bind returns the entry already bound for a key, so each later Load sees the current
			// value after a Reload.
			T Setting<T>(string key, T value) => config == null ? value : config.Bind(Prefab.name, key, value, new ConfigDescription(key)).Value;
			Range RangeSetting(string key, Range range) => new(Setting("Minimum " + key, range.min), Setting("Maximum " + key, range.max));

			Range altitude = RangeSetting("altitude", RequiredAltitude), oceanDepth = RangeSetting("ocean depth", RequiredOceanDepth), groupSize = RangeSetting("group size", GroupSize);
			Forest forest = Setting("Forest", ForestSpawn);
			SpawnTime time = Setting("Spawn time", SpecificSpawnTime);
			// Forest.Yes allows only forest and any other value only outside it. Day and night are
			// both allowed only for SpawnTime.Always.
			SpawnData spawnData = new()
			{
				m_name = Prefab.name, m_prefab = Prefab, m_biome = Setting("Biome", Biome), m_biomeArea = (Heightmap.BiomeArea)Setting("Spawn area", SpecificSpawnArea),
				m_minAltitude = altitude.min, m_maxAltitude = altitude.max, m_minOceanDepth = oceanDepth.min, m_maxOceanDepth = oceanDepth.max,
				m_inForest = forest == Forest.Yes, m_outsideForest = forest != Forest.Yes,
				m_requiredGlobalKey = typeof(GlobalKey).GetField(Setting("Required global key", RequiredGlobalKey).ToString()).GetCustomAttribute<InternalName>().internalName,
				m_spawnChance = Setting("Spawn chance", SpawnChance), m_groupSizeMin = (int)groupSize.min, m_groupSizeMax = (int)groupSize.max,
				m_spawnInterval = Setting("Check spawn interval", CheckSpawnInterval), m_spawnAtDay = time == SpawnTime.Always, m_spawnAtNight = time == SpawnTime.Always,
				m_maxSpawned = Setting("Maximum", Maximum)
			};
			// The entry is always built but joins the spawn list only when Can spawn is true, for
			// example after the file sets it.
			if (Setting("Can spawn", CanSpawn))
				spawnSystem.m_spawners.Add(spawnData);
		}

		[HarmonyPatch(typeof(SpawnSystem), "Awake")]
		private static class LoadCreatures
		{
			/// <summary>
			/// Runs on every SpawnSystem Awake, so each new system gets one fresh entry per
			/// creature.
			/// </summary>
			private static void Postfix(SpawnSystem __instance) => creatures.ForEach(creature => creature.Load(__instance));
		}
	}

	internal class Drop
	{
		public Range Amount = new(1f, 1f);
		public float DropChance = 100f;
	}

	internal class DropList : Dictionary<string, Drop>
	{
		/// <summary>
		/// Reading a missing name adds a Drop of one item at 100 percent, so Drops[name] can be
		/// changed without adding it first.
		/// </summary>
		public new Drop this[string prefabName] => TryGetValue(prefabName, out Drop drop) ? drop : base[prefabName] = new Drop();
	}

	public class LocalizeKey
	{
		internal readonly Dictionary<string, string> texts = new();

		public LocalizeKey English(string text) => Set(text);

		public LocalizeKey German(string text) => Set(text);

		public LocalizeKey French(string text) => Set(text);

		public LocalizeKey Italian(string text) => Set(text);

		public LocalizeKey Spanish(string text) => Set(text);

		public LocalizeKey Russian(string text) => Set(text);

		public LocalizeKey Chinese(string text) => Set(text);

		public LocalizeKey Portuguese_Brazilian(string text) => Set(text);

		/// <summary>
		/// CallerMemberName passes the calling method's name, such as Portuguese_Brazilian, as the
		/// key. Setting a language again replaces its text.
		/// </summary>
		private LocalizeKey Set(string text, [CallerMemberName] string language = "")
		{
			texts[language] = text;
			return this;
		}
	}
}
