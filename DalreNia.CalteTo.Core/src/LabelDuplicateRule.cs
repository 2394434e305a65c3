/*
 * Duplicate label limits: per quadrant (zero), none at all, or unlimited.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable]
	public enum LabelDuplicateRule
	{
		OneDuplicateLabelPerQuadrant = 0,
		NoDuplicateLabels = 1,
		UnlimitedDuplicateLabels = 2
	}
}
