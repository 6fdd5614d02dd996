/*
 * Registers all of the plugin's content with the game during Awake: two forge-crafted items, ten
 * workbench build pieces, a trophy item and piece, one creature with localized names and a drop,
 * and five bare prefabs, all taken from the same "plainswalkers" source. After that single pass it
 * starts a file watcher and applies Harmony patches. Configuration goes through the config helper,
 * which binds each entry in BepInEx and registers it with the one shared ConfigSync instance. The
 * watcher reloads the file when it changes on disk, and OnDestroy saves it on shutdown.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ItemManager;
using JetBrains.Annotations;
using PieceManager;
using ServerSync;
using UnityEngine;
using CreatureManager;


namespace PlainsWalkers
{
	[BepInPlugin(ModGUID, ModName, ModVersion)]
	public class PlainsWalkersPlugin : BaseUnityPlugin
	{
		internal const string ModName = "PlainsWalkers";
		internal const string ModVersion = "0.0.4";
		internal const string Author = "quaririx";
		/// <summary>
		/// The GUID joins author and mod name with a dot; it keys the Harmony instance, the
		/// ConfigSync instance and the config file name.
		/// </summary>
		private const string ModGUID = Author + "." + ModName;
		private static string ConfigFileName = ModGUID + ".cfg";
		/// <summary>
		/// The full path is the BepInEx config folder plus the file name. ReadConfigValues tests
		/// only this exact path, even though the watcher also looks in subfolders.
		/// </summary>
		private static string ConfigFileFullPath = BepInEx.Paths.ConfigPath + Path.DirectorySeparatorChar + ConfigFileName;
		private readonly Harmony _harmony = new(ModGUID);
		public static readonly ManualLogSource GPLogger =
			BepInEx.Logging.Logger.CreateLogSource(ModName);

		/// <summary>
		/// Every entry made through config() is registered on this single instance. Both the
		/// current version and the minimum required version are ModVersion, so the required minimum
		/// equals the mod's own version.
		/// </summary>
		private static readonly ConfigSync ConfigSync = new(ModGUID)
		{ DisplayName = ModName, CurrentVersion = ModVersion, MinimumRequiredVersion = ModVersion };
		/// <summary>
		/// Assigned in Awake before any other content is set up, and null until then.
		/// </summary>
		private static ConfigEntry<bool> _serverConfigLocked;

		[UsedImplicitly]
		private class ConfigurationManagerAttributes
		{
			/// <summary>
			/// The field is nullable, so null can be told apart from an explicit false; each new
			/// instance starts at false.
			/// </summary>
			public bool? Browsable = false;
		}

		public void Awake()
		{

			// Bound first and handed to AddLockingConfigEntry, which makes it ConfigSync's lock
			// switch. Through config() its description gains the " [Synced with Server]" suffix.
			_serverConfigLocked = config("General", "Force Server Config", true,
				"Force Server Config");
			ConfigSync.AddLockingConfigEntry(_serverConfigLocked);
            // The 3 passed with the forge goes to Crafting.Add. Crafting costs 200 BlackMetal, 200
            // Iron and 25 YagluthDrop, and each upgrade costs 100, 100 and 5.
            Item edgeItem = new("plainswalkers", "PlainsWalkersEdge");
			edgeItem.Name.English("PlainsWalkers Edge");
			edgeItem.Description.English("PlainsWalkers Edge");
			edgeItem.Crafting.Add(ItemManager.CraftingTable.Forge,3);
			edgeItem.RequiredItems.Add("BlackMetal", 200);
			edgeItem.RequiredItems.Add("Iron", 200);
			edgeItem.RequiredItems.Add("YagluthDrop", 25);
			edgeItem.RequiredUpgradeItems.Add("BlackMetal", 100);
			edgeItem.RequiredUpgradeItems.Add("Iron", 100);
			edgeItem.RequiredUpgradeItems.Add("YagluthDrop", 5);
			// Same setup as the first item but with its own counts: 20 BlackMetal, 40 ElderBark
			// and 10 SurtlingCore to craft, and 2, 4 and 1 per upgrade.
			Item pwblade = new("plainswalkers", "Glæsisvellir");
			pwblade.Name.English("Glæsisvellir");
			pwblade.Description.English("Glæsisvellir");
			pwblade.Crafting.Add(ItemManager.CraftingTable.Forge, 3);
			pwblade.RequiredItems.Add("BlackMetal", 20);
			pwblade.RequiredItems.Add("ElderBark", 40);
			pwblade.RequiredItems.Add("SurtlingCore", 10);
			pwblade.RequiredUpgradeItems.Add("BlackMetal", 2);
			pwblade.RequiredUpgradeItems.Add("ElderBark", 4);
			pwblade.RequiredUpgradeItems.Add("SurtlingCore", 1);
			// KarvePW1 through KarvePW10 come from ten copies of the same block that differ only
			// in prefab name. They share one display name and one cost (10 DeerHide, 30 FineWood,
			// 80 BronzeNails, 20 Resin), so a name or cost change must be repeated in every block.
			// Their trailing false on RequiredItems.Add differs from the true used by the trophy
			// piece.
			BuildPiece Karve1 = new("plainswalkers", "KarvePW1");
			Karve1.Crafting.Set(PieceManager.CraftingTable.Workbench);
			Karve1.Category.Add(BuildPieceCategory.Misc);
			Karve1.SpecialProperties.AdminOnly = false;
			Karve1.Name.English("Race Karve PlainsWalkers");
			Karve1.Description.English("Race Karve PlainsWalkers");
			Karve1.RequiredItems.Add("DeerHide", 10, false);
			Karve1.RequiredItems.Add("FineWood", 30, false);
			Karve1.RequiredItems.Add("BronzeNails", 80, false);
			Karve1.RequiredItems.Add("Resin", 20, false);
			BuildPiece Karve2 = new("plainswalkers", "KarvePW2");
			Karve2.Crafting.Set(PieceManager.CraftingTable.Workbench);
			Karve2.Category.Add(BuildPieceCategory.Misc);
			Karve2.SpecialProperties.AdminOnly = false;
			Karve2.Name.English("Race Karve PlainsWalkers");
			Karve2.Description.English("Race Karve PlainsWalkers");
			Karve2.RequiredItems.Add("DeerHide", 10, false);
			Karve2.RequiredItems.Add("FineWood", 30, false);
			Karve2.RequiredItems.Add("BronzeNails", 80, false);
			Karve2.RequiredItems.Add("Resin", 20, false);
			BuildPiece Karve3 = new("plainswalkers", "KarvePW3");
			Karve3.Crafting.Set(PieceManager.CraftingTable.Workbench);
			Karve3.Category.Add(BuildPieceCategory.Misc);
			Karve3.SpecialProperties.AdminOnly = false;
			Karve3.Name.English("Race Karve PlainsWalkers");
			Karve3.Description.English("Race Karve PlainsWalkers");
			Karve3.RequiredItems.Add("DeerHide", 10, false);
			Karve3.RequiredItems.Add("FineWood", 30, false);
			Karve3.RequiredItems.Add("BronzeNails", 80, false);
			Karve3.RequiredItems.Add("Resin", 20, false);
            BuildPiece Karve4 = new("plainswalkers", "KarvePW4");
            Karve4.Crafting.Set(PieceManager.CraftingTable.Workbench);
            Karve4.Category.Add(BuildPieceCategory.Misc);
            Karve4.SpecialProperties.AdminOnly = false;
            Karve4.Name.English("Race Karve PlainsWalkers");
            Karve4.Description.English("Race Karve PlainsWalkers");
            Karve4.RequiredItems.Add("DeerHide", 10, false);
            Karve4.RequiredItems.Add("FineWood", 30, false);
            Karve4.RequiredItems.Add("BronzeNails", 80, false);
            Karve4.RequiredItems.Add("Resin", 20, false);
            BuildPiece Karve5 = new("plainswalkers", "KarvePW5");
            Karve5.Crafting.Set(PieceManager.CraftingTable.Workbench);
            Karve5.Category.Add(BuildPieceCategory.Misc);
            Karve5.SpecialProperties.AdminOnly = false;
            Karve5.Name.English("Race Karve PlainsWalkers");
            Karve5.Description.English("Race Karve PlainsWalkers");
            Karve5.RequiredItems.Add("DeerHide", 10, false);
            Karve5.RequiredItems.Add("FineWood", 30, false);
            Karve5.RequiredItems.Add("BronzeNails", 80, false);
            Karve5.RequiredItems.Add("Resin", 20, false);
            BuildPiece Karve6 = new("plainswalkers", "KarvePW6");
            Karve6.Crafting.Set(PieceManager.CraftingTable.Workbench);
            Karve6.Category.Add(BuildPieceCategory.Misc);
            Karve6.SpecialProperties.AdminOnly = false;
            Karve6.Name.English("Race Karve PlainsWalkers");
            Karve6.Description.English("Race Karve PlainsWalkers");
            Karve6.RequiredItems.Add("DeerHide", 10, false);
            Karve6.RequiredItems.Add("FineWood", 30, false);
            Karve6.RequiredItems.Add("BronzeNails", 80, false);
            Karve6.RequiredItems.Add("Resin", 20, false);
            BuildPiece Karve7 = new("plainswalkers", "KarvePW7");
            Karve7.Crafting.Set(PieceManager.CraftingTable.Workbench);
            Karve7.Category.Add(BuildPieceCategory.Misc);
            Karve7.SpecialProperties.AdminOnly = false;
            Karve7.Name.English("Race Karve PlainsWalkers");
            Karve7.Description.English("Race Karve PlainsWalkers");
            Karve7.RequiredItems.Add("DeerHide", 10, false);
            Karve7.RequiredItems.Add("FineWood", 30, false);
            Karve7.RequiredItems.Add("BronzeNails", 80, false);
            Karve7.RequiredItems.Add("Resin", 20, false);
            BuildPiece Karve8 = new("plainswalkers", "KarvePW8");
            Karve8.Crafting.Set(PieceManager.CraftingTable.Workbench);
            Karve8.Category.Add(BuildPieceCategory.Misc);
            Karve8.SpecialProperties.AdminOnly = false;
            Karve8.Name.English("Race Karve PlainsWalkers");
            Karve8.Description.English("Race Karve PlainsWalkers");
            Karve8.RequiredItems.Add("DeerHide", 10, false);
            Karve8.RequiredItems.Add("FineWood", 30, false);
            Karve8.RequiredItems.Add("BronzeNails", 80, false);
            Karve8.RequiredItems.Add("Resin", 20, false);
            BuildPiece Karve9 = new("plainswalkers", "KarvePW9");
            Karve9.Crafting.Set(PieceManager.CraftingTable.Workbench);
            Karve9.Category.Add(BuildPieceCategory.Misc);
            Karve9.SpecialProperties.AdminOnly = false;
            Karve9.Name.English("Race Karve PlainsWalkers");
            Karve9.Description.English("Race Karve PlainsWalkers");
            Karve9.RequiredItems.Add("DeerHide", 10, false);
            Karve9.RequiredItems.Add("FineWood", 30, false);
            Karve9.RequiredItems.Add("BronzeNails", 80, false);
            Karve9.RequiredItems.Add("Resin", 20, false);
            // This is the last of the ten copies; KarvePW1 describes the settings they all share.
            BuildPiece Karve10 = new("plainswalkers", "KarvePW10");
            Karve10.Crafting.Set(PieceManager.CraftingTable.Workbench);
            Karve10.Category.Add(BuildPieceCategory.Misc);
            Karve10.SpecialProperties.AdminOnly = false;
            Karve10.Name.English("Race Karve PlainsWalkers");
            Karve10.Description.English("Race Karve PlainsWalkers");
            Karve10.RequiredItems.Add("DeerHide", 10, false);
            Karve10.RequiredItems.Add("FineWood", 30, false);
            Karve10.RequiredItems.Add("BronzeNails", 80, false);
            Karve10.RequiredItems.Add("Resin", 20, false);
			// The spawn fields are fixed here: Meadows, altitude 1 to 1000, ocean depth 0 to 0,
			// group size exactly 1, check interval 600 and a maximum of 1, alongside SpawnChance 0
			// and CanSpawn false. ConfigurationEnabled is set to true in the same initializer.
			CreatureManager.Creature dagur = new("plainswalkers", "DagurPlainsWalkers", "assets")
			{
                Biome = Heightmap.Biome.Meadows,
                SpecificSpawnArea = SpawnArea.Everywhere,
                RequiredAltitude = new Range(1f, 1000f),
                RequiredOceanDepth = new Range(0f, 0f),
                ForestSpawn = Forest.Yes,
                RequiredGlobalKey = GlobalKey.None,
                SpawnChance = 0f,
                GroupSize = new Range(1f, 1f),
                CheckSpawnInterval = 600,
                SpecificSpawnTime = SpawnTime.Always,
                Maximum = 1,
                ConfigurationEnabled = true,
                CanSpawn = false
            };
			// Localize returns an object whose language methods chain, which gives the creature a
			// name in eight languages in one expression.
			dagur.Localize()
            .Portuguese_Brazilian("Dagur Caminhantes das planícies")
            .English("Dagur Plains Walkers")
            .German("Dagur Plains Wanderers")
            .Italian("Dagur Plains Walkers")
            .Russian("Дагур Плейнс Уокерс")
            .Spanish("Caminantes de las llanuras de Dagur")
            .Chinese("达古尔平原步行者")
            .French("Marcheurs des plaines de Dagur");
			// Drops is indexed by prefab name, and that name must match the DagurTrophyDrop item
			// created just below. Amount 1..1 collapses to a single value, and DropChance is 100f.
			dagur.Drops["DagurTrophyDrop"].Amount = new Range(1f, 1f);
			dagur.Drops["DagurTrophyDrop"].DropChance = 100f;
            // This prefab name is the one the creature's drop entry and the trophy piece's second
            // requirement both refer to.
            Item DagurTrophyDrop = new("plainswalkers", "DagurTrophyDrop");
            DagurTrophyDrop.Name.English("Dagur Trophy");
            DagurTrophyDrop.Description.English("Dagur Trophy");
            // The trophy piece costs 4 Wood and one DagurTrophyDrop, which ties building it to the
            // creature's drop.
            BuildPiece DagurTrophy = new("plainswalkers", "DagurTrophy");
            DagurTrophy.Name.English("Dagur Trophy");
            DagurTrophy.Description.English("Dagur Trophy");
            DagurTrophy.Category.Add(BuildPieceCategory.Misc);
            DagurTrophy.Crafting.Set(PieceManager.CraftingTable.Workbench);
            DagurTrophy.RequiredItems.Add("Wood", 4, true);
            DagurTrophy.RequiredItems.Add("DagurTrophyDrop", 1, true);
            // These five prefabs are registered without Item or BuildPiece wrappers, so nothing
            // here gives them names, recipes or categories.
            ItemManager.PrefabManager.RegisterPrefab("plainswalkers", "DagurRAG");
			ItemManager.PrefabManager.RegisterPrefab("plainswalkers", "cultista_root_projectilt");
			ItemManager.PrefabManager.RegisterPrefab("plainswalkers", "CultistaRaizes");
			ItemManager.PrefabManager.RegisterPrefab("plainswalkers", "Cultista_fireclaw");
			ItemManager.PrefabManager.RegisterPrefab("plainswalkers", "Cultista_double");
			// The watcher and the Harmony patches start only after all the content above has been
			// constructed.
			SetupWatcher();
			_harmony.PatchAll();
		}

		private void OnDestroy()
		{
			// Writes the current entry values back to the cfg file when the plugin object is
			// destroyed.
			Config.Save();
		}

		private void SetupWatcher()
		{
			// The filter is the file name alone, matched inside the BepInEx config folder.
			FileSystemWatcher watcher = new(BepInEx.Paths.ConfigPath, ConfigFileName);
			watcher.Changed += ReadConfigValues;
			watcher.Created += ReadConfigValues;
			watcher.Renamed += ReadConfigValues;
			// Subdirectories are watched too, but ReadConfigValues still checks only the top-level
			// path.
			watcher.IncludeSubdirectories = true;
			// Events are marshalled through BepInEx's ThreadingHelper rather than handled on the
			// watcher's own thread, so Config.Reload runs in that context as well.
			watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
			watcher.EnableRaisingEvents = true;
		}

		private void ReadConfigValues(object sender, FileSystemEventArgs e)
		{
			// If the file is missing, for example after a Renamed event moved it away, the method
			// returns without reloading.
			if (!File.Exists(ConfigFileFullPath)) return;
			try
			{
				GPLogger.LogDebug("ReadConfigValues called");
				Config.Reload();
			}
			catch
			{
				// Any exception from Reload is caught and reported as two error lines, and nothing
				// is rethrown.
				GPLogger.LogError($"There was an issue loading your {ConfigFileName}");
				GPLogger.LogError("Please check your config entries for spelling and format!");
			}
		}

		/// <summary>
		/// Appends a sync marker to the description, binds the entry in BepInEx, then registers it
		/// with the shared ConfigSync and sets whether it is synced. For example, group "General",
		/// name "Force Server Config", default true and description "Force Server Config" produce
		/// the description "Force Server Config [Synced with Server]".
		/// </summary>
		private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true)
		{
			ConfigDescription extendedDescription =
				new(
					description.Description +
					(synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"),
					description.AcceptableValues, description.Tags);
			// Bind runs before registration, so ConfigSync receives an entry that is already bound
			// to this plugin's Config.
			ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);

			SyncedConfigEntry<T> syncedConfigEntry = ConfigSync.AddConfigEntry(configEntry);
			// The flag is set from the same synchronizedSetting that chose the suffix above, so
			// the shown text matches the sync setting.
			syncedConfigEntry.SynchronizedConfig = synchronizedSetting;

			return configEntry;
		}

		/// <summary>
		/// This overload wraps the plain text in a ConfigDescription with no acceptable values or
		/// tags and forwards it to the main overload.
		/// </summary>
		private ConfigEntry<T> config<T>(string group, string name, T value, string description,
			bool synchronizedSetting = true) =>
			config(group, name, value, new ConfigDescription(description), synchronizedSetting);
	}
}
