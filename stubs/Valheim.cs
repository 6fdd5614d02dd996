// Stands in for the game's own classes: plain fields; the managers hook the Awake methods with Harmony.
using System.Collections.Generic;
using UnityEngine;

public class Heightmap
{
	public enum Biome { Meadows = 1 }

	public enum BiomeArea { Everything = 3 }
}

public class ObjectDB : MonoBehaviour
{
	public static ObjectDB instance;
	public List<GameObject> m_items = new();
	public List<Recipe> m_recipes = new();

	private void Awake() => instance = this;
}

public class ZNetScene : MonoBehaviour
{
	public static ZNetScene instance;
	public List<GameObject> m_prefabs = new();

	private void Awake() => instance = this;

	public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab.name == name);
}

public class SpawnSystem : MonoBehaviour
{
	public List<SpawnData> m_spawners = new();

	/// <summary>
	/// Empty in this stub, whereas the game's SpawnSystem.Awake sets the system up; here it serves
	/// only for Harmony postfixes to attach to.
	/// </summary>
	private void Awake()
	{
	}
}

public class SpawnData
{
	public string m_name;
	public GameObject m_prefab;
	public Heightmap.Biome m_biome;
	public Heightmap.BiomeArea m_biomeArea;
	public float m_minAltitude, m_maxAltitude, m_minOceanDepth, m_maxOceanDepth, m_spawnChance, m_spawnInterval;
	public bool m_inForest, m_outsideForest, m_spawnAtDay, m_spawnAtNight;
	public string m_requiredGlobalKey;
	public int m_groupSizeMin, m_groupSizeMax, m_maxSpawned;
}

public class Recipe
{
	public ItemDrop m_item;
	/// <summary>
	/// The game stores a CraftingStation here, not a name.
	/// </summary>
	public string m_craftingStation;
	public int m_minStationLevel;
	public List<Piece.Requirement> m_resources = new();
}

public class ItemDrop : MonoBehaviour
{
	public string m_name, m_description;
}

public class Piece : MonoBehaviour
{
	public string m_name, m_description, m_category, m_craftingStation;
	public List<Requirement> m_resources = new();

	public class Requirement
	{
		public string m_resItem;
		public int m_amount, m_amountPerLevel;
		public bool m_recover;
	}
}

public class Character : MonoBehaviour
{
	public string m_name;
}

public class CharacterDrop : MonoBehaviour
{
	public List<Drop> m_drops = new();

	public class Drop
	{
		public GameObject m_prefab;
		public int m_amountMin, m_amountMax;
		public float m_chance;
	}
}

public class Localization
{
	public static Localization instance = new();
	public string SelectedLanguage = "English";
}
