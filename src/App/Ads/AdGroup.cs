using System.Collections.Generic;
using UnityEngine;

namespace App.Ads
{
/// <summary>
/// An ad placement shared by slots: its UV rectangle, and the banner texture per edition.
/// </summary>
public class AdGroup : ScriptableObject
{
	public int Id;

	public bool Removeable;

	public int BannerId;

	public int AdRefCount;

	public List<string> Editions = new List<string>();

	public List<string> Textures = new List<string>();

	public Vector2 AdrectUv0;

	public Vector2 AdrectUv1 = new Vector2(1f, 1f);
}
}
