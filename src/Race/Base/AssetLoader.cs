using System.IO;
using UnityEngine;

namespace Race.Base
{
/// <summary>Loads an asset by its project path ("Avatar/.../Avatar.prefab") from the resources.</summary>
public class al
{
	public static Object B(string path)
	{
		return Resources.Load(Path.ChangeExtension(path, null));
	}
}

public class AssetLoader : al
{
}
}
