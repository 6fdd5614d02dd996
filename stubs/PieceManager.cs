// Stands in for PieceManager, the build-piece library: pieces from asset bundles (blank here) with their station, category and costs.
using ItemManager;

namespace PieceManager
{
	public enum CraftingTable { Workbench }

	public enum BuildPieceCategory { Misc }

	public struct SpecialProperties
	{
		public bool AdminOnly;
	}

	public class BuildPiece
	{
		public readonly LocalizedText Name, Description;
		public readonly Station Crafting = new();
		public readonly Categories Category = new();
		public readonly Requirements RequiredItems = new();
		public SpecialProperties SpecialProperties;

		public BuildPiece(string assetBundleFileName, string prefabName)
		{
			Piece piece = Crafting.piece = Category.piece = RequiredItems.piece = PrefabManager.RegisterPrefab(assetBundleFileName, prefabName).AddComponent<Piece>();
			Name = new(text => piece.m_name = text);
			Description = new(text => piece.m_description = text);
		}
	}

	public class Station
	{
		internal Piece piece;

		public void Set(CraftingTable table) => piece.m_craftingStation = table.ToString();
	}

	public class Categories
	{
		internal Piece piece;

		public void Add(BuildPieceCategory category) => piece.m_category = category.ToString();
	}

	public class Requirements
	{
		internal Piece piece;

		public void Add(string item, int amount, bool recover) =>
			piece.m_resources.Add(new Piece.Requirement { m_resItem = item, m_amount = amount, m_recover = recover });
	}
}
