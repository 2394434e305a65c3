using System;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The shape drawn at the start or end of a line. GdiPlusDrawingConverter maps each member to
	/// the System.Drawing LineCap of the same name.
	/// </summary>
	[Serializable]
	public enum DrawingLineCap
	{
		Round = 0,
		AnchorMask = 1,
		ArrowAnchor = 2,
		Custom = 3,
		DiamondAnchor = 4,
		Flat = 5,
		NoAnchor = 6,
		RoundAnchor = 7,
		Square = 8,
		SquareAnchor = 9,
		Triangle = 10
	}
}
