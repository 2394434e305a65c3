/*
 * Pen style contract for TAB features. Width comes three ways: byte pixels, double points and an
 * int MIF value. It also covers pattern, color, conversion to and from a style string, and a
 * FileStream dump.
 */
using System.IO;

namespace DalreNia.CalteTo.Core
{
	internal interface ITABFeaturePen
	{
		int GetPenDefIndex();
		TABPenDef GetPenDefRef();
		byte GetPenWidthPixel();
		double GetPenWidthPoint();
		int GetPenWidthMIF();
		byte GetPenPattern();
		int GetPenColor();
		string GetPenStyleString();
		TABPenDef CsDefaultPen { get; set; }
		int M_nPenDefIndex { get; set; }
		void SetPenWidthPixel(byte val);
		void SetPenWidthPoint(double val);
		void SetPenWidthMIF(int val);
		void SetPenPattern(byte val);
		void SetPenColor(int clr);
		void SetPenFromStyleString(string pszStyleString);
		void DumpPenDef(FileStream fpOut);
	}
}
