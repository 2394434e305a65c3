/*
 * Wrap modes: tiling, clamping, or tiling flipped on X, Y or both.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable]
	public enum GeoWrapMode
	{
		Tile = 0,
		Clamp = 1,
		TileFlipX = 2,
		TileFlipY = 3,
		TileFlipXY = 4
	}
}
