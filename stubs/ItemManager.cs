// Stands in for ItemManager, the item library: prefabs from asset bundles (blank here: the art is not) and the items' recipes.
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ItemManager
{
	public enum CraftingTable { Forge }

	public static class PrefabManager
	{
		private static readonly List<GameObject> prefabs = new();

		static PrefabManager() => new Harmony("ItemManager").CreateClassProcessor(typeof(PrefabManager)).Patch();

		/// <summary>
		/// Bundle and folder are ignored, unlike the real library, which loads the prefab from
		/// them.
		/// </summary>
		public static GameObject RegisterPrefab(string assetBundleFileName, string prefabName, string folderName = "assets")
		{
			GameObject prefab = new(prefabName);
			prefabs.Add(prefab);
			return prefab;
		}

		[HarmonyPatch(typeof(ZNetScene), "Awake"), HarmonyPostfix]
		private static void AddPrefabs(ZNetScene __instance) => __instance.m_prefabs.AddRange(prefabs);

		[HarmonyPatch(typeof(ObjectDB), "Awake"), HarmonyPostfix]
		private static void AddItems(ObjectDB __instance)
		{
			foreach (Item item in Item.items)
			{
				__instance.m_items.Add(item.Prefab);
				foreach (KeyValuePair<CraftingTable, int> station in item.Crafting)
					__instance.m_recipes.Add(new Recipe
					{
						m_item = item.Prefab.GetComponent<ItemDrop>(), m_craftingStation = station.Key.ToString(), m_minStationLevel = station.Value,
						m_resources = item.RequiredItems.Keys.Union(item.RequiredUpgradeItems.Keys).Select(name => new Piece.Requirement
						{
							m_resItem = name,
							m_amount = item.RequiredItems.TryGetValue(name, out int amount) ? amount : 0,
							m_amountPerLevel = item.RequiredUpgradeItems.TryGetValue(name, out int perLevel) ? perLevel : 0
						}).ToList()
					});
			}
		}
	}

	public class Item
	{
		internal static readonly List<Item> items = new();
		public readonly GameObject Prefab;
		public readonly LocalizedText Name, Description;
		public readonly Dictionary<CraftingTable, int> Crafting = new();
		public readonly Dictionary<string, int> RequiredItems = new(), RequiredUpgradeItems = new();

		public Item(string assetBundleFileName, string prefabName)
		{
			Prefab = PrefabManager.RegisterPrefab(assetBundleFileName, prefabName);
			ItemDrop itemDrop = Prefab.AddComponent<ItemDrop>();
			Name = new(text => itemDrop.m_name = text);
			Description = new(text => itemDrop.m_description = text);
			items.Add(this);
		}
	}

	public class LocalizedText
	{
		private readonly Action<string> set;

		public LocalizedText(Action<string> set) => this.set = set;

		public void English(string text) => set(text);
	}
}
