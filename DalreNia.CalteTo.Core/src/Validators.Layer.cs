using System;

namespace DalreNia.CalteTo.Core
{
	internal static partial class Validators
	{
		/// <summary>
		/// A restriction layer draws either its restriction style or its custom styles: custom
		/// styles are allowed only with RestrictionStyle.UseCustomStyles.
		/// </summary>
		internal static void DefaultAndCustomStyleDuplicateForRestrictedLayer(RestrictionLayer restrictionLayer)
		{
			CheckParameterIsNotNull(restrictionLayer, "restrictionLayer");
			if (restrictionLayer.RestrictionStyle != RestrictionStyle.UseCustomStyles && restrictionLayer.CustomStyles.Count > 0)
			{
				throw new InvalidOperationException(ExceptionDescription.DefaultAndCustomStyleDuplicateForRestrictedLayer);
			}
		}
	}
}
