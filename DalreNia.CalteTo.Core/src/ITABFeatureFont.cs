/*
 * Font contract for TAB features: the font definition and its index and name, renaming, and a dump
 * to a stream.
 */
using System.IO;

namespace DalreNia.CalteTo.Core
{
	internal interface ITABFeatureFont
	{
		int GetFontDefIndex();
		TABFontDef GetFontDefRef();
		string GetFontNameRef();
		void SetFontName(string pszName);
		void DumpFontDef(Stream fpOut);
		int M_NFontDefIndex { get; set; }
		TABFontDef M_SFontDef { get; set; }
	}
}
