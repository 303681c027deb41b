using System.IO;
using UnityEngine;

namespace Race.Base
{
/// <summary>Loads an asset by its project path ("Avatar/.../Avatar.prefab") from the resources.</summary>
public class AssetLoader
{
	public static Object Load(string path)
	{
		return Resources.Load(Path.ChangeExtension(path, null));
	}
}
}
