namespace App.Ads
{
// Chooses the banner an ad group shows; a group shows its own banner, 0 means none.
public class BannerSelector
{
	public int A(int groupId, bool removeable)
	{
		return groupId > 0 ? groupId : 0;
	}
}

// Loads ad assets by project path ("Assets/...") through the asset loader.
public static class AssetResolver
{
	public static bool A()
	{
		return true;
	}

	public static UnityEngine.Object A(string path)
	{
		return Race.Base.AssetLoader.B(path.StartsWith("Assets/") ? path.Substring(7) : path);
	}
}
}
