using System;
using System.Collections.Generic;
using System.Linq;

#if MapSuitCoreOrignial
#else

namespace DalreNia.CalteTo.Core
{
    internal abstract class OGRStyleTool
    {
        private int m_bParsed;
        private double m_dfScale;
        private OGRSTUnitId m_eUnit;
        private OGRSTClassId m_eClassId;
        private string m_pszStyleString;

        #region Common function
        public abstract int Parse();

        public int Parse(OGRStyleParamId[] pasStyle, OGRStyleValue[] pasValue, int nCount)
        {

            string[] papszStyle = null;


            if (IsStyleParsed() == 1)
            {
                return 1;
            }

            StyleParsed();

            if (m_pszStyleString == null)
            {
                return 0;
            }

            papszStyle = CPLString.CSLTokenizeString2(m_pszStyleString, "()", 13).ToArray();


            if (papszStyle.Length > 2 || papszStyle.Length == 0)
            {
                CPLString.CSLDestroy(new List<string>(papszStyle));
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AppDefined, string.Format("Error in the format of the StyleTool {0}\n", m_pszStyleString));
                return 0;
            }

            string[] paszParams;
            int i;

            paszParams = CPLString.CSLTokenizeString2(papszStyle.Length > 1 ? papszStyle[1] : "", ",", 13).ToArray();

            switch (GetType())
            {
                case OGRSTClassId.OGRSTCPen:
                    if (!OGRPublicFun.EQUAL(papszStyle[0], "PEN"))
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AppDefined, string.Format("Error in the Type of StyleTool {0} should be a PEN Type\n", papszStyle[0]));
                        CPLString.CSLDestroy(new List<string>(papszStyle));
                        CPLString.CSLDestroy(new List<string>(paszParams));
                        return 0;
                    }
                    break;
                case OGRSTClassId.OGRSTCBrush:
                    if (!OGRPublicFun.EQUAL(papszStyle[0], "BRUSH"))
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AppDefined, string.Format("Error in the Type of StyleTool {0} should be a BRUSH Type\n", papszStyle[0]));
                        CPLString.CSLDestroy(new List<string>(papszStyle));
                        CPLString.CSLDestroy(new List<string>(paszParams));
                        return 0;
                    }
                    break;
                case OGRSTClassId.OGRSTCSymbol:
                    if (!OGRPublicFun.EQUAL(papszStyle[0], "SYMBOL"))
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AppDefined, string.Format("Error in the Type of StyleTool {0} should be a SYMBOL Type\n", papszStyle[0]));
                        CPLString.CSLDestroy(new List<string>(papszStyle));
                        CPLString.CSLDestroy(new List<string>(paszParams));
                        return 0;
                    }
                    break;
                case OGRSTClassId.OGRSTCLabel:
                    if (!OGRPublicFun.EQUAL(papszStyle[0], "LABEL"))
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AppDefined, string.Format("Error in the Type of StyleTool {0} should be a LABEL Type\n", papszStyle[0]));
                        CPLString.CSLDestroy(new List<string>(papszStyle));
                        CPLString.CSLDestroy(new List<string>(paszParams));
                        return 0;
                    }
                    break;
                case OGRSTClassId.OGRSTCVector:
                    if (!OGRPublicFun.EQUAL(papszStyle[0], "VECTOR"))
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AppDefined, string.Format("Error in the Type of StyleTool {0:s} should be a VECTOR Type\n", papszStyle[0]));
                        CPLString.CSLDestroy(new List<string>(papszStyle));
                        CPLString.CSLDestroy(new List<string>(paszParams));
                        return 0;
                    }
                    break;
                default:
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AppDefined, "Error in the Type of StyleTool, Type undetermined\n");
                    CPLString.CSLDestroy(new List<string>(papszStyle));
                    CPLString.CSLDestroy(new List<string>(paszParams));
                    return 0;
            }

            OGRSTUnitId eOrigUnit;
            double dfScale;

            eOrigUnit = m_eUnit;
            dfScale = m_dfScale;

            for (i = 0; i < paszParams.Length; i++)
            {
                string[] papszTokenNameValue;

                int j;
                int nTokenNameValue;

                papszTokenNameValue = CPLString.CSLTokenizeString2(paszParams[i], ":", 1).ToArray();

                nTokenNameValue = papszTokenNameValue.Length;

                if (nTokenNameValue < 1 || nTokenNameValue > 2)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Warning, CPLError.CPLE_AppDefined, string.Format("Error in the StyleTool String {0:s}", m_pszStyleString));
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Warning, CPLError.CPLE_AppDefined, string.Format("Malformed element #{0:d}(\"{1:s}\") skipped", i, paszParams[i]));

                    CPLString.CSLDestroy(new List<string>(papszTokenNameValue));
                    continue;
                }

                for (j = 0; j < nCount; j++)
                {

                    if (OGRPublicFun.EQUAL(pasStyle[j].pszToken, papszTokenNameValue[0]))
                    {

                        if (nTokenNameValue == 2 && pasStyle[j].bGeoref == 1)
                            SetpublicInputUnitFromParam(papszTokenNameValue[1]);
                        SetParamStr(pasStyle[j], pasValue[j], nTokenNameValue == 2 ? papszTokenNameValue[1] : "1");
                        break;
                    }
                }
                CPLString.CSLDestroy(new List<string>(papszTokenNameValue));
            }


            m_eUnit = eOrigUnit;
            m_dfScale = dfScale;

            CPLString.CSLDestroy(new List<string>(papszStyle));
            CPLString.CSLDestroy(new List<string>(paszParams));

            return 1;
        }
        public OGRStyleTool()
        {

        }

        public OGRStyleTool(OGRSTClassId eClassId)
        {
            m_eClassId = eClassId;
            m_dfScale = 1.0;
            m_eUnit = OGRSTUnitId.OGRSTUMM;
            m_pszStyleString = null;
            m_bParsed = 0;
        }

        public void StyleModified()
        {
        }

        public int IsStyleParsed()
        {
            return m_bParsed;
        }

        public void StyleParsed()
        {
            m_bParsed = 1;
        }

        public OGRSTClassId GetType()
        {
            return m_eClassId;
        }


        public void SetpublicInputUnitFromParam(string pszString)
        {
            if (pszString == null)
            {
                return;
            }
            char[] pszToken;

            pszToken = OGRPublicFun.strstr(pszString, "g")?.ToCharArray();
            if (pszToken != null)
            {
                SetUnit(OGRSTUnitId.OGRSTUGround, 1.0);
                pszToken[0] = '\0';
                return;
            }

            pszToken = OGRPublicFun.strstr(pszString, "px")?.ToCharArray();
            if (pszToken != null)
            {
                SetUnit(OGRSTUnitId.OGRSTUPixel, 1.0);
                pszToken[0] = '\0';
                return;
            }

            pszToken = OGRPublicFun.strstr(pszString, "pt")?.ToCharArray();
            if (pszToken != null)
            {
                SetUnit(OGRSTUnitId.OGRSTUPoints, 1.0);
                pszToken[0] = '\0';
                return;
            }

            pszToken = OGRPublicFun.strstr(pszString, "mm")?.ToCharArray();
            if (pszToken != null)
            {
                SetUnit(OGRSTUnitId.OGRSTUMM, 1.0);
                pszToken[0] = '\0';
                return;
            }

            pszToken = OGRPublicFun.strstr(pszString, "cm")?.ToCharArray();
            if (pszToken != null)
            {
                SetUnit(OGRSTUnitId.OGRSTUCM, 1.0);
                pszToken[0] = '\0';
                return;
            }

            pszToken = OGRPublicFun.strstr(pszString, "in")?.ToCharArray();
            if (pszToken != null)
            {
                SetUnit(OGRSTUnitId.OGRSTUInches, 1.0);
                pszToken[0] = '\0';
                return;
            }

            SetUnit(OGRSTUnitId.OGRSTUMM, 1.0);
        }

        public void SetUnit(OGRSTUnitId eUnit, double dfScale)
        {
            dfScale = 1.0;
            m_dfScale = dfScale;
            m_eUnit = eUnit;
        }

        public OGRSTUnitId GetUnit()
        {
            return m_eUnit;
        }

        public void SetStyleString(string pszStyleString)
        {
            m_pszStyleString = pszStyleString;
        }

        #endregion
        public string GetParamStr(OGRStyleParamId sStyleParam, OGRStyleValue sStyleValue, ref int bValueIsNull)
        {
            if (Parse() == 0)
            {
                bValueIsNull = 1;
                return null;
            }
            if (sStyleValue.bValid == 1)
            {
                bValueIsNull = 0;
            }
            else
            {
                bValueIsNull = 1;
            }

            if (bValueIsNull == 1) return null;
            switch (sStyleParam.eType)
            {
                case OGRSType.OGRSTypeString:
                    return sStyleValue.pszValue;

                case OGRSType.OGRSTypeDouble:
                    if (sStyleParam.bGeoref != 0)
                        return CPLString.CPLSPrintf("{0:f}", ComputeWithUnit(sStyleValue.dfValue, sStyleValue.eUnit));
                    else
                        return CPLString.CPLSPrintf("{0:f}", sStyleValue.dfValue);
                case OGRSType.OGRSTypeInteger:
                    if (sStyleParam.bGeoref != 0)
                        return CPLString.CPLSPrintf("{0:d}", ComputeWithUnit(sStyleValue.nValue, sStyleValue.eUnit));
                    else
                        return CPLString.CPLSPrintf("{0:d}", sStyleValue.nValue);
                case OGRSType.OGRSTypeBoolean:
                    return CPLString.CPLSPrintf("{0:d}", sStyleValue.nValue);
                default:
                    bValueIsNull = 1;
                    return null;
            }
        }

        public double GetParamDbl(OGRStyleParamId sStyleParam, OGRStyleValue sStyleValue, ref int bValueIsNull)
        {
            if (Parse() == 0)
            {
                bValueIsNull = 1;
                return 0.0;
            }


            if (sStyleValue.bValid == 1)
            {
                bValueIsNull = 0;
            }
            else
            {
                bValueIsNull = 1;
            }
            if (bValueIsNull == 1) return 0.0;

            switch (sStyleParam.eType)
            {

                case OGRSType.OGRSTypeString:
                    if (sStyleParam.bGeoref != 0)
                        return ComputeWithUnit(double.Parse(sStyleValue.pszValue), sStyleValue.eUnit);
                    else
                        return double.Parse(sStyleValue.pszValue);
                case OGRSType.OGRSTypeDouble:
                    if (sStyleParam.bGeoref != 0)
                        return ComputeWithUnit(sStyleValue.dfValue, sStyleValue.eUnit);
                    else
                        return sStyleValue.dfValue;
                case OGRSType.OGRSTypeInteger:
                    if (sStyleParam.bGeoref != 0)
                        return ComputeWithUnit(sStyleValue.nValue, sStyleValue.eUnit);
                    else
                        return sStyleValue.nValue;
                case OGRSType.OGRSTypeBoolean:
                    return sStyleValue.nValue;
                default:
                    bValueIsNull = 1;
                    return 0.0;
            }
        }

        public void SetParamStr(OGRStyleParamId sStyleParam, OGRStyleValue sStyleValue, string pszParamString)
        {
            Parse();
            StyleModified();
            sStyleValue.bValid = 1;
            sStyleValue.eUnit = GetUnit();

            switch (sStyleParam.eType)
            {
                case OGRSType.OGRSTypeString:
                    sStyleValue.pszValue = pszParamString;
                    break;
                case OGRSType.OGRSTypeDouble:
                    sStyleValue.dfValue = CplConv.CPLAtof(pszParamString);

                    break;
                case OGRSType.OGRSTypeInteger:
                case OGRSType.OGRSTypeBoolean:
                    sStyleValue.nValue = int.Parse(pszParamString);
                    break;
                default:
                    sStyleValue.bValid = 0;
                    break;
            }
        }

        public double ComputeWithUnit(double dfValue, OGRSTUnitId eInputUnit)
        {
            OGRSTUnitId eOutputUnit = GetUnit();

            double dfReturnValue = dfValue;
            if (eOutputUnit == eInputUnit) return dfValue;

            switch (eInputUnit)
            {
                case OGRSTUnitId.OGRSTUGround:
                    dfReturnValue = dfValue / m_dfScale;
                    break;
                case OGRSTUnitId.OGRSTUPixel:
                    dfReturnValue = dfValue / 2834.64;
                    break;
                case OGRSTUnitId.OGRSTUPoints:
                    dfReturnValue = dfValue / 2834.64;
                    break;
                case OGRSTUnitId.OGRSTUMM:
                    dfReturnValue = 0.001 * dfValue;
                    break;
                case OGRSTUnitId.OGRSTUCM:
                    dfReturnValue = 0.01 * dfValue;
                    break;
                case OGRSTUnitId.OGRSTUInches:
                    dfReturnValue = dfValue / 39.37;
                    break;
            }
            switch (eOutputUnit)
            {
                case OGRSTUnitId.OGRSTUGround:
                    dfReturnValue *= m_dfScale;
                    break;
                case OGRSTUnitId.OGRSTUPixel:
                    dfReturnValue *= 2834.64;
                    break;
                case OGRSTUnitId.OGRSTUPoints:
                    dfReturnValue *= 2834.64;
                    break;
                case OGRSTUnitId.OGRSTUMM:
                    dfReturnValue *= 1000.0;
                    break;
                case OGRSTUnitId.OGRSTUCM:
                    dfReturnValue *= 100.0;
                    break;
                case OGRSTUnitId.OGRSTUInches:
                    dfReturnValue *= 39.37;
                    break;
            }

            return dfReturnValue;
        }

        public int ComputeWithUnit(int nValue, OGRSTUnitId eUnit)
        {
            return (int)ComputeWithUnit((double)nValue, eUnit);
        }


    }



    internal class OGRStyleLabel : OGRStyleTool
    {
        public OGRStyleParamId[] asStyleLabel = new OGRStyleParamId[] 
        {
            new OGRStyleParamId( 0,  "f",   0, OGRSType.OGRSTypeString ),
            new OGRStyleParamId( 1,  "s",   1, OGRSType.OGRSTypeDouble ),
            new OGRStyleParamId( 2,  "t",   0, OGRSType.OGRSTypeString ),
            new OGRStyleParamId( 3,  "a",   0, OGRSType.OGRSTypeDouble ),
            new OGRStyleParamId( 4,  "c",   0, OGRSType.OGRSTypeString ),
            new OGRStyleParamId( 5,  "b",   0, OGRSType.OGRSTypeString ),
            new OGRStyleParamId( 6,  "m",   0, OGRSType.OGRSTypeString ),
            new OGRStyleParamId( 7,  "p",   0, OGRSType.OGRSTypeInteger ),
            new OGRStyleParamId( 8,  "dx",   1, OGRSType.OGRSTypeDouble ),
            new OGRStyleParamId( 9,  "dy",   1, OGRSType.OGRSTypeDouble ),
            new OGRStyleParamId( 10, "dp",   1, OGRSType.OGRSTypeDouble ),
            new OGRStyleParamId( 11, "bo",   0, OGRSType.OGRSTypeBoolean ),
            new OGRStyleParamId( 12, "it",   0, OGRSType.OGRSTypeBoolean ),
            new OGRStyleParamId( 13, "un",   0, OGRSType.OGRSTypeBoolean ),
            new OGRStyleParamId( 14, "l",   0, OGRSType.OGRSTypeInteger ),
            new OGRStyleParamId( 15, "st",   0, OGRSType.OGRSTypeBoolean ),
            new OGRStyleParamId( 16, "w",   0, OGRSType.OGRSTypeDouble ),
            new OGRStyleParamId( 17, "ah",   0, OGRSType.OGRSTypeString ),
            new OGRStyleParamId( 18, "av",   0, OGRSType.OGRSTypeString ),
            new OGRStyleParamId( 19, "h",   0, OGRSType.OGRSTypeString ),


        };

        public OGRStyleLabel():
            base(OGRSTClassId.OGRSTCLabel)
        {
            m_pasStyleValue = System.Array.ConvertAll(new OGRStyleValue[20], v => new OGRStyleValue());
        }

        OGRStyleValue[] m_pasStyleValue;

        public override int Parse()
        {
            return Parse(asStyleLabel, m_pasStyleValue, 20);
        }
    }

}
    #endif
