/*
 * Holds shared numeric constants: tolerances, iteration limits, WGS84 ellipsoid values, angle
 * conversions and per-projection coefficients, grouped by the section comments. All are static
 * readonly fields set once at type initialisation, except the four pole and aspect selectors,
 * which are const and so can serve as switch case labels. Several values appear more than once
 * under different names, and each copy is an independent field.
 */
using System;

namespace DalreNia.CalteTo.Core
{
	internal static class DataConst
	{
		internal static readonly double RA4 = 17.0 / 360.0;
		internal static readonly double RA6 = 67.0 / 3024.0;
		internal static readonly double RV4 = 5.0 / 72.0;
		internal static readonly double RV6 = 55.0 / 1296.0;
		/// <summary>
		/// Computed from Math.PI at type initialisation; HALFPI below holds the same value as a
		/// literal.
		/// </summary>
		internal static readonly double PI_OVER_2 = Math.PI / 2;
		//A small number for precision - this can be enlarged a little for less precision, but will run longer.
		// this can also be reduced good for greater accuracy, but at the cost of speed.
		internal static readonly double genau = 1e-12;
		/// <summary>
		/// Square of genau, so 1e-24, and it follows genau automatically if that value is edited.
		/// </summary>
		internal static readonly double genau2 = genau * genau;
		/// <summary>
		/// WGS84 semi-major axis in metres; the next field is that ellipsoid's eccentricity
		/// squared.
		/// </summary>
		internal static readonly double SRS_WGS84_SEMIMAJOR = 6378137.0;
		internal static readonly double SRS_WGS84_ESQUARED = 0.0066943799901413165;
		/// <summary>
		/// π/2 as a literal, equal to PI_OVER_2.
		/// </summary>
		internal static readonly double HALFPI = 1.5707963267948966;
		internal static readonly double EPS12 = 1.0e-12;
		/// <summary>
		/// EPS10 and TOL share the value 1e-10 but are separate fields.
		/// </summary>
		internal static readonly double EPS10 = 1.0e-10;
		/// <summary>
		/// π/4 as a literal.
		/// </summary>
		internal static readonly double FORTPI = 0.78539816339744833;
		internal static readonly double TOL = 1.0e-10;

		/// <summary>
		/// Exact binary fractions, for example C04 = 3/64 = 0.046875 and C88 = 315/1024 =
		/// 0.3076171875.
		/// </summary>
		internal static readonly double C00 = 1.0;
		internal static readonly double C02 = 0.25;
		internal static readonly double C04 = 0.046875;
		internal static readonly double C06 = 0.01953125;
		internal static readonly double C08 = 0.01068115234375;
		internal static readonly double C22 = 0.75;
		internal static readonly double C44 = 0.46875;
		internal static readonly double C46 = 0.01302083333333333333;
		internal static readonly double C48 = 0.00712076822916666666;
		internal static readonly double C66 = 0.36458333333333333333;
		internal static readonly double C68 = 0.00569661458333333333;
		internal static readonly double C88 = 0.3076171875;
		internal static readonly int MAX_ITER = 10;
		internal static readonly int EN_SIZE = 5;

		/// <summary>
		/// Compile-time constants, unlike the surrounding fields, so they work as case labels when
		/// choosing north-polar, south-polar, equatorial or oblique handling.
		/// </summary>
		internal const int N_POLE = 0;
		internal const int S_POLE = 1;
		internal const int EQUIT = 2;
		internal const int OBLIQ = 3;

		/// <summary>
		/// Independent iteration caps of 10, 15 and 30; raising one leaves the others unchanged.
		/// </summary>
		internal static readonly int NITER = 10;
		internal static readonly int N_ITER = 15;
		internal static readonly int maxiter = 30;
		/// <summary>
		/// EPSILON and TOL7 are both 1e-7.
		/// </summary>
		internal static readonly double EPSILON = 1e-7;
		internal static readonly double TOL7 = 1e-7;
		/// <summary>
		/// Twenty-digit π literal, the same literal Math.PI uses.
		/// </summary>
		internal static readonly double PI = 3.14159265358979323846;
		/// <summary>
		/// 1 plus 1e-14, a limit just over one.
		/// </summary>
		internal static readonly double ONE_TOL = 1.00000000000001;
		/// <summary>
		/// 4/3 truncated to 15 digits.
		/// </summary>
		internal static readonly double M = 1.333333333333333;
		/// <summary>
		/// Square of π/2.
		/// </summary>
		internal static readonly double HLFPI2 = 2.46740110027233965467;
		internal static readonly double lamB = -0.34894976726250681539;
		internal static readonly double n = 0.63055844881274687180;
		internal static readonly double F = 1.89724742567461030582;
		internal static readonly double Azab = 0.81650043674686363166;
		internal static readonly double Azba = 1.82261843856185925133;
		internal static readonly double T = 1.27246578267089;
		internal static readonly double rhoc = 1.20709121521568721927;
		internal static readonly double cAzc = 0.69691523038678375519;
		internal static readonly double sAzc = 0.71715351331143607555;
		/// <summary>
		/// Both are √2/2; the two literals differ only in digits beyond double precision.
		/// </summary>
		internal static readonly double C45 = 0.70710678118654752469;
		internal static readonly double S45 = 0.70710678118654752410;
		/// <summary>
		/// cos 20° and sin(−20°).
		/// </summary>
		internal static readonly double C20 = 0.93969262078590838411;
		internal static readonly double S20 = -0.34202014332566872236;
		/// <summary>
		/// 110° and 104° expressed in radians.
		/// </summary>
		internal static readonly double R110 = 1.91986217719376253360;
		internal static readonly double R104 = 1.81514242207410275904;
		internal static readonly double ONEEPS = 1.000000001;
		internal static readonly double EPS07 = 1e-7;
		internal static readonly int NITER_Boggs = 20;

		internal static readonly double FXC = 2.00276;
		internal static readonly double FXC2 = 1.11072;
		internal static readonly double FYC = 0.49931;
		/// <summary>
		/// √2.
		/// </summary>
		internal static readonly double FYC2 = 1.41421356237309504880;

		// These are used in many projections
		internal static readonly double C1 = 1.0 / 6.0;
		/// <summary>
		/// Series denominators 1/120, 1/24, 1/3 and 1/15. C1 above and SIXTH below are both 1/6.
		/// </summary>
		internal static readonly double C2 = 1.0 / 120.0;
		internal static readonly double C3 = 1.0 / 24.0;
		internal static readonly double C4 = 1.0 / 3.0;
		internal static readonly double C5 = 1.0 / 15.0;
		internal static readonly int APA_SIZE = 3;
		internal static readonly double P00 = 1 / 3.0;
		internal static readonly double P01 = 31 / 180.0;
		internal static readonly double P02 = 517 / 5040.0;
		internal static readonly double P10 = 23 / 360.0;
		internal static readonly double P11 = 251 / 3780.0;
		internal static readonly double P20 = 0.016415012942191543;

		// These are for COLLIGNON
		internal static readonly double FXC_Collg = 1.12837916709551257390;
		/// <summary>
		/// √π here and 2/√π in FXC_Collg, so the two multiply to 2 up to rounding.
		/// </summary>
		internal static readonly double FYC_Collg = 1.77245385090551602729;
		/// <summary>
		/// RXM is 1/XM and RYM is 1/YM, letting callers multiply instead of divide.
		/// </summary>
		internal static readonly double XM = 0.97720502380583979224;
		internal static readonly double RXM = 1.02332670794648848847;
		internal static readonly double YM = 3.06998012383946546542;
		internal static readonly double RYM = 0.32573500793527993544;
		// For BERGHAUS
		internal static readonly double THIRD = 1.0 / 3.0;

		// These are for DENOY
		internal static readonly double C0 = 0.95;
		/// <summary>
		/// −1/12 and 1/600.
		/// </summary>
		internal static readonly double C1_Denoy = -0.08333333333333333333;
		internal static readonly double C3_Denoy = 0.00166666666666666666;
		internal static readonly double D1 = 0.9;
		internal static readonly double D5 = 0.03;
		internal static readonly double FC = 0.92131773192356127802;
		/// <summary>
		/// 1/π.
		/// </summary>
		internal static readonly double RP = 0.31830988618379067154;

		// These are for ECKERT2
		internal static readonly double FXC_Eck2 = 0.46065886596178063902;
		internal static readonly double FYC_Eck2 = 1.44720250911653531871;
		/// <summary>
		/// C13 is 1/3, and ONEEPS_Eck2 exceeds 1 by 1e-7.
		/// </summary>
		internal static readonly double C13 = 1.0 / 3.0;
		internal static readonly double ONEEPS_Eck2 = 1.0000001;

		// These are for ECKERT4
		internal static readonly double C_x = 0.42223820031577120149;
		internal static readonly double C_y = 1.32650042817700232218;
		/// <summary>
		/// RC_y is 1/C_y; C_p is 2 + π/2, and RC_p is its reciprocal.
		/// </summary>
		internal static readonly double RC_y = .75386330736002178205;
		internal static readonly double C_p = 3.57079632679489661922;
		internal static readonly double RC_p = .28004957675577868795;
		internal static readonly int NITER_Eck4 = 6;
		// These are for FAHEY
		internal static readonly double XF = 0.44101277172455148219;
		internal static readonly double RXF = 2.26750802723822639137;
		internal static readonly double YF = 0.88202554344910296438;
		internal static readonly double RYF = 1.13375401361911319568;
		internal static readonly double TOL_Fahey = 1e-6;

		// These are for Foucaut
		internal static readonly double LOOP_TOL = 1e-7;
		/// <summary>
		/// YF_Gall is 1 + √2/2 and XF_Gall is √2/2; the R- fields are their reciprocals, so
		/// RXF_Gall equals √2.
		/// </summary>
		internal static readonly double YF_Gall = 1.70710678118654752440;
		internal static readonly double XF_Gall = 0.70710678118654752469;
		internal static readonly double RYF_Gall = 0.58578643762690495119;
		internal static readonly double RXF_Gall = 1.41421356237309504880;

		// These are for Gins8
		internal static readonly double Cl_Gins8 = 0.000952426;
		internal static readonly double Cp = 0.162388;
		/// <summary>
		/// 1/12.
		/// </summary>
		internal static readonly double C12 = 0.08333333333333333333;
		internal static readonly int MAX_ITER_Gn_sinu = 8;

		// These are for HATANO
		internal static readonly int NITER_Hatano = 20;
		internal static readonly double ONETOL_Hatano = 1.000001;
		/// <summary>
		/// RCN, RCS, RYCN, RYCS and RXC_Hatano are the reciprocals of CN, CS, FYCN, FYCS and
		/// FXC_Hatano, e.g. 1/0.85 = 1.17647.
		/// </summary>
		internal static readonly double CN = 2.67595;
		internal static readonly double CS = 2.43763;
		internal static readonly double RCN = 0.37369906014686373063;
		internal static readonly double RCS = 0.41023453108141924738;
		internal static readonly double FYCN = 1.75859;
		internal static readonly double FYCS = 1.93052;
		internal static readonly double RYCN = 0.56863737426006061674;
		internal static readonly double RYCS = 0.51799515156538134803;
		internal static readonly double FXC_Hatano = 0.85;
		internal static readonly double RXC_Hatano = 1.17647058823529411764;
		/// <summary>
		/// Multiply degrees by this: 90 gives π/2. RAD_TO_DEG is the reciprocal.
		/// </summary>
		internal static readonly double DEG_TO_RAD = Math.PI / 180.0;
		internal static readonly double RAD_TO_DEG = 180 / Math.PI;
		/// <summary>
		/// One arc-second in radians, π/648000.
		/// </summary>
		internal static readonly double SEC_TO_RAD = 4.84813681109535993589914102357e-6;
		internal static readonly double SIXTH = .16666666666666666666;

		//
		// 	Winkel Tripel
		//
		internal static readonly double a10 = 0.975534;
		internal static readonly double a12 = -0.119161;
		internal static readonly double a32 = -0.0143059;
		internal static readonly double a14 = -0.0547009;
		internal static readonly double b01 = 1.00384;
		internal static readonly double b21 = 0.0802894;
		internal static readonly double b03 = 0.0998909;
		internal static readonly double b41 = 0.000199025;
		internal static readonly double b23 = -0.0285500;
		internal static readonly double b05 = -0.0491032;

		/// <summary>
		/// Bit flags meant to be combined with bitwise OR; 1, 2, 4 and 8 are single bits.
		/// </summary>
		internal static readonly byte IS_ANAL_XL_YL = 1;
		/// <summary>
		/// Single bits that combine with OR, e.g. IS_ANAL_XL_YL | IS_ANAL_HK = 5, and are tested
		/// with (flags &amp; IS_ANAL_HK) != 0. OR on two bytes yields an int in C#, so storing the
		/// result back in a byte needs a cast.
		/// </summary>
		internal static readonly byte IS_ANAL_XP_YP = 2;
		internal static readonly byte IS_ANAL_HK = 4;
		internal static readonly byte IS_ANAL_CONV = 8;

		//
		// LCC (Lambert conformal conic)
		//
		internal static readonly int NITER_Phi2 = 15;

		// For lcca
		internal static readonly int MAX_ITER_Lcca = 10;
		internal static readonly double DEL_TOL = 1e-12;

		// Mbx.cs
		internal static readonly double EPS08 = 1e-08;
		/// <summary>
		/// 2π, 3π/2 and 5π/2.
		/// </summary>
		internal static readonly double TWOPI = 6.283185307179586;
		internal static readonly double PI_HALFPI = 4.71238898038469;
		internal static readonly double TWOPI_HALFPI = 7.853981633974483;
		internal static readonly int MAX_ITER10 = 10;

		//
		// 	McBryde-Thomas Flat-Polar (Sine) (MH)
		//
		internal static readonly double C1_Mbt_fps = 0.45503;
		internal static readonly double C2_Mbt_fps = 1.36509;
		internal static readonly double C3_Mbt_fps = 1.41546;
		internal static readonly double C_x_Mbt_fps = 0.22248;
		internal static readonly double C_y_Mbt_fps = 1.44492;
		/// <summary>
		/// 1/3.
		/// </summary>
		internal static readonly double C1_2_Mbt_fps = 1.0 / 3.0;
		//
		// 	McBryde-Thomas Flat-Polar Parabolic (Sinusoidal)
		//
		internal static readonly double CS_Mbtfpp = 0.95257934441568037152;
		internal static readonly double FXC_Mbtfpp = 0.92582009977255146156;
		internal static readonly double FYC_Mbtfpp = 3.40168025708304504493;
		/// <summary>
		/// 2/3, 1/3, and 1 plus 1e-7.
		/// </summary>
		internal static readonly double C23_Mbtfpp = 2.0 / 3.0;
		internal static readonly double C13_Mbtfpp = 1.0 / 3.0;
		internal static readonly double ONEEPS_Mbtfpp = 1.0000001;
		internal static readonly int NITER20 = 20;
		//
		// 	McBride-Thomas Flat-Pole Quartic (Caster)
		//
		internal static readonly double ONETOL_Mbtfpq = 1.000001;
		/// <summary>
		/// Reciprocal pairs: RC, RYC and RXC are 1/C, 1/FYC and 1/FXC. C_Mbtfpq and RC_Mbtfpq match
		/// YF_Gall and RYF_Gall.
		/// </summary>
		internal static readonly double C_Mbtfpq = 1.70710678118654752440;
		internal static readonly double RC_Mbtfpq = 0.58578643762690495119;
		internal static readonly double FYC_Mbtfpq = 1.87475828462269495505;
		internal static readonly double RYC_Mbtfpq = 0.53340209679417701685;
		internal static readonly double FXC_Mbtfpq = 0.31245971410378249086;
		internal static readonly double RXC_Mbtfpq = 3.20041258076506210122;
		internal static readonly int NITER9 = 9;

		//
		// *
		//  * MOD_ORIG.H
		//
		internal static readonly double SEC5_TO_RAD = 0.48481368110953599359;
		/// <summary>
		/// SEC5_TO_RAD is 1e5 times SEC_TO_RAD, and RAD_TO_SEC5 is its reciprocal.
		/// </summary>
		internal static readonly double RAD_TO_SEC5 = 2.06264806247096355156;
		internal static readonly int Nbf = 5;
		internal static readonly int Ntpsi = 9;
		internal static readonly int Ntphi = 8;

		//
		// NZcub.cs
		//
		internal static readonly double ATOL = 1e-50;

		// Aacos.cs
		internal static readonly double ONE_TOL_Aacos = 1.00000000000001;

		// PutpsubB.cs
		internal static readonly double C_x_Putp2 = 1.8949;
		internal static readonly double C_y_Putp2 = 1.71848;
		internal static readonly double C_p_Putp2 = 0.6141848493043784;
		internal static readonly int NITER10 = 10;
		/// <summary>
		/// π/3.
		/// </summary>
		internal static readonly double PI_DIV_3 = 1.0471975511965976;

		// Putp4p.cs
		internal static readonly double C = 0.79788456;
		/// <summary>
		/// 1/π².
		/// </summary>
		internal static readonly double RPISQ = 0.1013211836;

		// PutpsubJ.cs
		internal static readonly double C_Putp5 = 1.01346;
		internal static readonly double D = 1.2158542;

		// Putp6.cs
		internal static readonly double CON_POLE = 1.732050807568877;
		/// <summary>
		/// CON_POLE above is √3.
		/// </summary>
		internal static readonly double EPS09 = 1e-09;
		internal static readonly int NITER6 = 6;

		// PutpsubC.cs
		internal static readonly double TOL08 = 1e-08;
		internal static readonly int NITER8 = 8;

		// putpsubD.cs
		internal static readonly double CONV = 1e-10;

		// Urm5.cs
		internal static readonly double FC1 = 1.0;
		/// <summary>
		/// After FC1 = 1, each FCn is 1/(n(n−1)): n = 2 gives 1/2, n = 5 gives 1/20, n = 8 gives
		/// 1/56.
		/// </summary>
		internal static readonly double FC2 = 0.5;
		internal static readonly double FC3 = 1.0 / 6.0;
		internal static readonly double FC4 = 1.0 / 12.0;
		internal static readonly double FC5 = 1.0 / 20.0;
		internal static readonly double FC6 = 1.0 / 30.0;
		internal static readonly double FC7 = 1.0 / 42.0;
		internal static readonly double FC8 = 1.0 / 56.0;
		//
		// Urm5fps.cs
		//
		internal static readonly double C_x_Urmfps = .8773826753;
		internal static readonly double Cy_Urmfps = 1.139753528477;
		// Mod.cs
		internal static readonly double TWO_THRD = 2.0 / 3.0;
		/// <summary>
		/// 2/27, 4π/3, π², 2π², π²/2 and 2/π.
		/// </summary>
		internal static readonly double C2_27 = 2.0 / 27.0;
		internal static readonly double PI4_3 = 4.1887902047863909846;
		internal static readonly double PISQ = 9.8696044010893586188;
		internal static readonly double TPISQ = 19.739208802178717237;
		internal static readonly double HPISQ = 4.9348022005446793094;
		internal static readonly double TWORPI = 0.63661977236758134308;

		// Wag2.cs
		internal static readonly double C_x_Wag2 = 0.92483;
		internal static readonly double C_y_Wag2 = 1.38725;
		internal static readonly double C_p1_Wag2 = 0.88022;
		internal static readonly double C_p2_Wag2 = 0.88550;
		internal static readonly double TWOTHIRD = 2.0 / 3.0;
		/// <summary>
		/// Same value as TWORPI.
		/// </summary>
		internal static readonly double TWO_D_PI = 0.63661977236758134308;

		// Wink1.cs
		internal static readonly double Y_COR = 0.05280;
		internal static readonly double PHI_LIM = 0.71093078197902358062;
		
		// Geocent.cs
		internal static readonly long GEOCENT_NO_ERROR = 0;
		/// <summary>
		/// Distinct bits, so several errors combine with OR: A and B together give 12. NO_ERROR is
		/// 0, with no bit set.
		/// </summary>
		internal static readonly long GEOCENT_A_ERROR = 4;
		internal static readonly long GEOCENT_B_ERROR = 8;
		internal static readonly long GEOCENT_A_LESS_B_ERROR = 16;

		// Robin.cs
		internal static readonly double EPS = 1e-12;
		internal static readonly double FXC_Robin = 0.8487;
		internal static readonly double FYC_Robin = 1.3523;
		internal static readonly int NODES = 18;
		/// <summary>
		/// RC1_Robin is the reciprocal of C1_Robin.
		/// </summary>
		internal static readonly double C1_Robin = 11.45915590261646417544;
		internal static readonly double RC1_Robin = 0.08726646259971647884;

		internal static readonly double EPS14 = 1e-14;

		// Various North, South, East and West characters - Note, these are not solved for culture.
		// This is used in ProjectionInfo.ParseEsriString
		internal static readonly string sym = "NnEeSsWw";
		/// <summary>
		/// sym lists each direction letter in both cases, so matching needs no case conversion. SPI
		/// is π rounded to 11 decimals, slightly above Math.PI.
		/// </summary>
		internal static readonly double SPI = 3.14159265359;

		// pj_mlfn.cs
		internal static readonly double ONEPI = 3.14159265358979323846;
	}
}
