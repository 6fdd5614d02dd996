// Plays BepInEx and the game for the plugin: loads it and a world, prints what the game got, saves on Enter.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using PlainsWalkers;
using UnityEngine;

public static class Host
{
	/// <summary>
	/// Paths.ConfigPath must be set before AddComponent, because the BaseUnityPlugin constructor
	/// builds the config file path from it. ManagerObject must be set too, since Creature.Load
	/// finds the plugin through it.
	/// </summary>
	public static PlainsWalkersPlugin LoadPlugin(string configPath)
	{
		Paths.ConfigPath = Directory.CreateDirectory(configPath).FullName;
		Chainloader.ManagerObject = new GameObject("BepInEx_Manager");
		return Chainloader.ManagerObject.AddComponent<PlainsWalkersPlugin>();
	}

	/// <summary>
	/// Each AddComponent runs that component's Awake at once, which sets the static instance and
	/// fires the Harmony postfixes that fill it. ZNetScene comes before SpawnSystem because
	/// Creature.Load resolves drop prefabs through ZNetScene.instance. Every call builds a new
	/// world, and the instances point at the latest one.
	/// </summary>
	public static GameObject LoadWorld()
	{
		GameObject world = new("World");
		world.AddComponent<ObjectDB>();
		world.AddComponent<ZNetScene>();
		world.AddComponent<SpawnSystem>();
		return world;
	}

	private static void Main(string[] args)
	{
		// The language has to be chosen before LoadWorld, since creature names are picked when
		// SpawnSystem wakes.
		if (args.Length > 1)
			Localization.instance.SelectedLanguage = args[1];
		PlainsWalkersPlugin plugin = LoadPlugin(args[0]);
		GameObject world = LoadWorld();
		foreach (Recipe recipe in ObjectDB.instance.m_recipes)
			Console.WriteLine($"Recipe {recipe.m_item.name} \"{recipe.m_item.m_name}\" at {recipe.m_craftingStation} level {recipe.m_minStationLevel}: "
				+ string.Join(", ", recipe.m_resources.Select(item => $"{item.m_resItem} {item.m_amount} (+{item.m_amountPerLevel} a level)")));
		foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
			Console.WriteLine(prefab.GetComponent<Piece>() is Piece piece
				? $"Piece {prefab} \"{piece.m_name}\" at {piece.m_craftingStation}, {piece.m_category}: " + string.Join(", ", piece.m_resources.Select(item => $"{item.m_resItem} {item.m_amount}" + (item.m_recover ? " refunded" : "")))
				: prefab.GetComponent<Character>() is Character character
				? $"Creature {prefab} \"{character.m_name}\" drops " + string.Join(", ", prefab.GetComponent<CharacterDrop>().m_drops.Select(drop => $"{drop.m_prefab} {drop.m_amountMin} to {drop.m_amountMax} at chance {drop.m_chance}"))
				: $"Prefab {prefab}");
		// Prints every public field of each spawn entry through reflection.
		foreach (SpawnData spawn in world.GetComponent<SpawnSystem>().m_spawners)
			Console.WriteLine("Spawn " + string.Join(", ", typeof(SpawnData).GetFields().Select(field => $"{field.Name} {field.GetValue(spawn)}")));
		Console.WriteLine("Press Enter to quit; edits to the config file are reloaded meanwhile.");
		Console.ReadLine();
		// Destroy runs the plugin's OnDestroy, which writes the config file.
		UnityEngine.Object.Destroy(plugin);
	}
}
