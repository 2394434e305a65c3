/*
 * Predictor codes 1 to 3: none, horizontal, floating point; zero is unnamed.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum Predictor
	{
		NONE = 1,
		HORIZONTAL = 2,
		FLOATINGPOINT = 3
	}
}
