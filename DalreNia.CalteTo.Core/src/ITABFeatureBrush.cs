/*
 * Brush style contract for TAB features. It reads and writes int foreground and background colors,
 * and byte pattern and transparency values. It converts to and from a style string, and dumps the
 * brush definition to a FileStream.
 */
using System.IO;

namespace DalreNia.CalteTo.Core
{
    internal interface ITABFeatureBrush
    {
        TABBrushDef CsDefaultBrush { get; set; }
        int GetBrushDefIndex();
        TABBrushDef GetBrushDefRef();
        int GetBrushFGColor();
		int GetBrushBGColor();
		byte GetBrushPattern();
		byte GetBrushTransparent();
		void SetBrushFGColor(int clr);
		void SetBrushBGColor(int clr);
		void SetBrushPattern(byte val);
		void SetBrushTransparent(byte val);
		string GetBrushStyleString();
		void SetBrushFromStyleString(string pszStyleString);
		void DumpBrushDef(FileStream fpOut);
		int M_nBrushDefIndex { get; set; }
    }
}
