namespace App.Ads
{
/// <summary>
/// Chooses the banner an ad group shows; a group shows its own banner, 0 means none.
/// </summary>
public class BannerSelector
{
	public int SelectBanner(int groupId, bool removeable)
	{
		return groupId > 0 ? groupId : 0;
	}
}

/// <summary>
/// Loads ad assets by project path ("Assets/...") through the asset loader.
/// </summary>
public static class AssetResolver
{
	public static bool UseAssetLoader()
	{
		return true;
	}

	public static UnityEngine.Object Load(string path)
	{
		return Race.Base.AssetLoader.Load(path.StartsWith("Assets/") ? path.Substring(7) : path);
	}
}
}
