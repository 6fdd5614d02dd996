/*
 * Uses xUnit to check what the plugin registers once it is loaded into a fresh temporary config
 * folder. LoadedPlugin is a class fixture, so one plugin, its config file and the static game
 * instances are shared by all tests. Tests that read items, recipes or prefabs call Host.LoadWorld
 * first, so the Awake postfixes fill a new world. The reload test puts the False value back when
 * it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx.Configuration;
using PlainsWalkers;
using UnityEngine;
using Xunit;

public class LoadedPlugin
{
	/// <summary>
	/// The file name must be the plugin's GUID plus .cfg, since BaseUnityPlugin builds its path
	/// that way.
	/// </summary>
	public readonly string ConfigFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "quaririx.PlainsWalkers.cfg");
	public readonly PlainsWalkersPlugin Plugin;

	public LoadedPlugin()
	{
		Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
		// Written before loading, so the config constructor reads it.
		File.WriteAllText(ConfigFile, "[General]\nForce Server Config = False\n");
		Plugin = Host.LoadPlugin(Path.GetDirectoryName(ConfigFile));
	}
}

public class PluginTests : IClassFixture<LoadedPlugin>
{
	private readonly LoadedPlugin loaded;
	private readonly ConfigEntry<bool> locked;

	public PluginTests(LoadedPlugin loaded)
	{
		this.loaded = loaded;
		// The plugin has already bound this key, so Bind returns its entry and the default true is
		// ignored.
		locked = loaded.Plugin.Config.Bind("General", "Force Server Config", true, null);
	}

	private static GameObject Prefab(string name) => ZNetScene.instance.GetPrefab(name);

	private static string[] Costs(IEnumerable<Piece.Requirement> resources) =>
		resources.Select(item => $"{item.m_resItem} {item.m_amount} {item.m_amountPerLevel} {item.m_recover}").ToArray();

	[Fact]
	public void ConfigTakesTheFileValueAndDestroySavesIt()
	{
		Assert.False(locked.Value);
		UnityEngine.Object.Destroy(loaded.Plugin);
		// Save writes the description as a ## line above the key; the plugin's description ends in
		// [Synced with Server].
		Assert.Matches(@"\[General\]\s+## Force Server Config \[Synced with Server\]\s+Force Server Config = False", File.ReadAllText(loaded.ConfigFile));
	}

	[Fact]
	public void WeaponsHaveRecipesAtForgeLevelThree()
	{
		Host.LoadWorld();
		// Single throws unless exactly one recipe matches the item, the Forge and level 3.
		string[] Recipe(string item) => Costs(ObjectDB.instance.m_recipes.Single(recipe => recipe.m_item.name == item && recipe.m_craftingStation == "Forge" && recipe.m_minStationLevel == 3).m_resources);
		// Each cost reads name, amount, per-level amount and refund. Names from the crafting list
		// come first, then the upgrade-only ones.
		Assert.Equal(new[] { "BlackMetal 200 100 False", "Iron 200 100 False", "YagluthDrop 25 5 False" }, Recipe("PlainsWalkersEdge"));
		Assert.Equal(new[] { "BlackMetal 20 2 False", "ElderBark 40 4 False", "SurtlingCore 10 1 False" }, Recipe("Glæsisvellir"));
	}

	[Fact]
	public void BoatsAreWorkbenchPiecesThatRefundNothing()
	{
		Host.LoadWorld();
		for (int number = 1; number <= 10; number++)
		{
			Piece boat = Prefab("KarvePW" + number).GetComponent<Piece>();
			Assert.Equal(("Workbench", "Misc"), (boat.m_craftingStation, boat.m_category));
			Assert.Equal(new[] { "DeerHide 10 0 False", "FineWood 30 0 False", "BronzeNails 80 0 False", "Resin 20 0 False" }, Costs(boat.m_resources));
		}
	}

	[Fact]
	public void DagurIsNamedDropsItsTrophyAndSpawnsOnlyWhenTheConfigSays()
	{
		// A language with no text falls back to English. The spawn lists stay empty while the file
		// leaves Can spawn unset.
		foreach ((string language, string name) in new[] { ("German", "Dagur Plains Wanderers"), ("Klingon", "Dagur Plains Walkers"), ("English", "Dagur Plains Walkers") })
		{
			Localization.instance.SelectedLanguage = language;
			Assert.Empty(Host.LoadWorld().GetComponent<SpawnSystem>().m_spawners);
			Assert.Equal(name, Prefab("DagurPlainsWalkers").GetComponent<Character>().m_name);
		}
		CharacterDrop.Drop drop = Assert.Single(Prefab("DagurPlainsWalkers").GetComponent<CharacterDrop>().m_drops);
		// The chance of 1 is DropChance 100 divided by 100.
		Assert.Equal((Prefab("DagurTrophyDrop"), 1, 1, 1f), (drop.m_prefab, drop.m_amountMin, drop.m_amountMax, drop.m_chance));

		File.WriteAllText(loaded.ConfigFile, "[DagurPlainsWalkers]\nCan spawn = True\nSpawn chance = 50\n");
		// Reload updates the bound entries, so the next LoadWorld adds the spawn with chance 50
		// from the file.
		loaded.Plugin.Config.Reload();
		SpawnData spawn = Assert.Single(Host.LoadWorld().GetComponent<SpawnSystem>().m_spawners);
		Assert.Equal((Heightmap.Biome.Meadows, 50f), (spawn.m_biome, spawn.m_spawnChance));
	}

	[Fact]
	public void TrophyIsAnItemAndAPieceThatRefundsItsCosts()
	{
		Host.LoadWorld();
		Assert.Contains(Prefab("DagurTrophyDrop"), ObjectDB.instance.m_items);
		Assert.Equal(new[] { "Wood 4 0 True", "DagurTrophyDrop 1 0 True" }, Costs(Prefab("DagurTrophy").GetComponent<Piece>().m_resources));
	}

	[Fact]
	public void EffectPrefabsAreInTheScene()
	{
		Host.LoadWorld();
		Assert.All(new[] { "DagurRAG", "cultista_root_projectilt", "CultistaRaizes", "Cultista_fireclaw", "Cultista_double" }, name => Assert.NotNull(Prefab(name)));
	}

	[Fact]
	public void EditsToTheConfigFileAreReloadedAndBadValuesReported()
	{
		TextWriter console = Console.Out;
		StringWriter log = new();
		try
		{
			File.WriteAllText(loaded.ConfigFile, "[General]\nForce Server Config = True\n");
			// The plugin has to notice the edit on its own; SpinUntil polls for up to 10 seconds.
			Assert.True(SpinWait.SpinUntil(() => locked.Value, 10000));
			// Log sources write to the console, so redirecting it captures the plugin's messages.
			Console.SetOut(log);
			File.WriteAllText(loaded.ConfigFile, "[General]\nForce Server Config = maybe\n");
			Assert.True(SpinWait.SpinUntil(() => log.ToString().Contains("Please check your config entries for spelling and format!"), 10000));
			Assert.Contains("There was an issue loading your quaririx.PlainsWalkers.cfg", log.ToString());
			// The unparsable value leaves the entry at True.
			Assert.True(locked.Value);
		}
		finally
		{
			Console.SetOut(console);
			// Restores False for the other tests that share the fixture.
			File.WriteAllText(loaded.ConfigFile, "[General]\nForce Server Config = False\n");
			SpinWait.SpinUntil(() => !locked.Value, 10000);
		}
	}
}
