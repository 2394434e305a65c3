/*
 * Symbol style contract for TAB features. It reads and writes a short number and size and an int
 * color. It builds a style string from an angle, parses one back, and dumps the definition to a
 * stream.
 */
using System.IO;

namespace DalreNia.CalteTo.Core
{
	internal interface ITABFeatureSymbol
	{
		int GetSymbolDefIndex();
		TABSymbolDef GetSymbolDefRef();
		short GetSymbolNo();
		short GetSymbolSize();
		int GetSymbolColor();
		void SetSymbolNo(short val);
		void SetSymbolSize(short val);
		void SetSymbolColor(int clr);
		string GetSymbolStyleString(double dfAngle);
		void SetSymbolFromStyleString(string pszStyleString);
		void DumpSymbolDef(Stream fpOut);
		int M_NSymbolDefIndex { get; set; }
		TABSymbolDef M_SSymbolDef { get; set; }
    }
}
