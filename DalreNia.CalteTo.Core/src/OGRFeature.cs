/*
 * Holds one feature record: a shared field definition, a geometry, a long feature id and one
 * OGRField slot per field, each with its own Set flag. The typed getters read a slot and convert
 * it according to the field's declared type. Indexes at or past the field count address special
 * fields instead: the feature id, the geometry name, the style and WKT text. The setters convert
 * an int, double, string or OGRField into the slot that matches the declared type and mark it set,
 * and they ignore type combinations they do not handle. Clone rebuilds a feature on the same
 * definition by sending geometry, each field, style and id back through these setters.
 */
using System;
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    //---------------------------------------------------------------------------
    // class OGRFeature
    // C# converted from OGRFeature.cpp of OGR(http://ogr.maptools.org/)
    //---------------------------------------------------------------------------
    internal class OGRFeature : GlobalFunction
    {
        //construct a feature for the given feature definition. 
        public OGRFeature(OGRFeatureDefn poDefnIn)
        {
            // Reference is called before the definition is stored, and a null definition throws
            // here. Clone passes this same object back in, so cloned features hold the same
            // definition instance.
            poDefnIn.Reference();
            poDefn = poDefnIn;

            /* Since most drivers use numbers as feature id, start with -1, this */
            /* will avoid id conflict when appending features to an existing file */
            nFID = OGRNullFID;

            // One slot is created per field, in field order, so slot i always pairs with
            // GetFieldDefn(i). Every slot starts unset, which makes the getters return 0, 0.0 or
            // null until a setter runs.
            pauFields = new List<OGRField>(poDefn.GetFieldCount());
            for (int iField = 0; iField < poDefn.GetFieldCount(); iField++)
            {
                pauFields.Add(new OGRField());
                pauFields[iField].Set = false;
                pauFields[iField].Set = false;
            }
        }
    
        //Access OGRFeatureDefn associated with this feature.
        public OGRFeatureDefn GetDefnRef()
        {
            return poDefn;
        }

        //Set the feature geometry.This method updates the features geometry from OGRGeometry Object.
        public OGRErr SetGeometryDirectly(OGRGeometry poGeomIn)
        {
            // Stores the caller's object itself, so later changes the caller makes to that
            // geometry show through GetGeometryRef. SetGeometry stores the result of clone()
            // instead.
            this.poGeometry = poGeomIn;
            return OGRErr.OGRERR_NONE;
        }
        //Set the feature geometry.This method updates the features geometry
        //clones the passed geometry, and assign the clone as the features current geometry.
        public OGRErr SetGeometry(OGRGeometry poGeomIn)
        {
            // A null argument clears the geometry. Otherwise the result of poGeomIn.clone() is
            // stored rather than poGeomIn.
            if (poGeomIn != null)
                poGeometry = poGeomIn.clone();
            else
                poGeometry = null;

            return OGRErr.OGRERR_NONE;
        }  
    
        //Fetch the feature geometry.
        public OGRGeometry GetGeometryRef()
        {
            return poGeometry;
        }
        //Duplicate feature.This method creates a new OGRFeature based on this feature.
        public OGRFeature Clone()
        {//the cloned feature shares the OGRFeatureDefn
            // Built on the same definition, the new feature has the same field count and starts
            // with all slots unset and FID -1 until the copies below run.
            OGRFeature newFeature = new OGRFeature(poDefn);

            //give orginal feature to the cloned feature
            newFeature.SetGeometry(this.poGeometry);
            // Each field goes through SetField(int, OGRField), which copies by declared type and
            // carries the Set flag across, so unset fields stay unset in the copy.
            for (int i = 0; i < poDefn.GetFieldCount();i++)
            { 
               newFeature.SetField(i,this.pauFields[i]);
            }
            // In this class GetStyleString always returns null, so a style is copied only when a
            // subclass overrides it.
            if (GetStyleString() != null) 
                newFeature.SetStyleString(GetStyleString());
            // The FID is copied last and replaces the -1 that the constructor assigned.
            newFeature.SetFID(this.GetFID());
 
            return newFeature;
        }

        //Fetch number of fields on this feature.
        public int GetFieldCount()
        {
            return poDefn.GetFieldCount();
        }
    
        //Fetch definition for this field.And Fetch an instance of this fields.
        public OGRFieldDefn GetFieldDefnRef( int iField )
        {
            return poDefn.GetFieldDefn( iField );
        }

        //Fetch the field index given field name.
        public int GetFieldIndex(string pszName)
        {
            return poDefn.GetFieldIndex(pszName);
        }
    
        //Test if a field has ever been assigned a value or not.
        public bool IsFieldSet(int iField)
        {
            // There is no bounds check. An index outside 0..GetFieldCount()-1 makes the list
            // indexer throw ArgumentOutOfRangeException.
            return pauFields[iField].Set;
        }
         
        //Fetch a handle to the internal field value given the index for the field 
        public OGRField GetRawFieldRef(int i)
        {
          // Returns the live slot, so writes through it change this feature's value and Set flag
          // directly.
          return pauFields[i];
        }
    
        //----------------------------------------------------------------------
        // GetFieldAsInteger()
        //Fetch field value as integer.
        //This method is the same as the C function OGR_F_GetFieldAsinteger_CPL().
        //----------------------------------------------------------------------
        public int GetFieldAsInteger( int iField)
        {
            // Indexes at or past the field count are special fields. With 3 fields, iField 3 gives
            // tempiField 0 (SPF_FID) and returns the FID, while iField 4 or higher reaches the
            // default and returns 0.
            int tempiField = iField - poDefn.GetFieldCount();
            OGRFieldDefn poFDefn;
            if (tempiField >= 0)//special fields
            {
                switch (tempiField)
                {
                    case GlobalVariable.SPF_FID:
                        // The long FID is cast to int, so values outside the int range do not come
                        // back intact.
                        return (int)this.GetFID(); 
                    default:
                        return 0;
                }
            }
	        else//regular field
            {
                poFDefn = this.poDefn.GetFieldDefn(iField);
                // The assertion fires for any index with no definition except -1. In both cases a
                // missing definition makes the method return 0 just below.
                if (poFDefn == null && iField!=-1) 
                { 
                    CPLErrorClass._CPLAssert("poFDefn != null || iField == -1 ", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                }
                if (poFDefn == null)
                    return 0;
                if (!IsFieldSet(iField))
                    return 0;
                // The conversion follows the declared type. A Real of 2.7 or -2.7 is truncated
                // toward zero to 2 or -2, and any type other than Integer, Real or String gives 0.
                if (poFDefn.GetType() == OGRFieldType.OFTInteger)
                    return pauFields[iField].Integer;
                else if (poFDefn.GetType() == OGRFieldType.OFTReal)
                    return (int)pauFields[iField].Real;
                else if (poFDefn.GetType() == OGRFieldType.OFTString)
                {
                    if (pauFields[iField].Str == null)
                        return 0;
                    // Convert.ToInt32 throws FormatException for text such as abc or 1.5 and
                    // OverflowException for out-of-range numbers. Only a null string falls back to
                    // 0.
                    return Convert.ToInt32(pauFields[iField].Str);
                }
                else
                    return 0;
            }
        }

        //----------------------------------------------------------------------
        // GetFieldAsDouble()
        //Fetch field value as double.
        //This method is the same as the C function OGR_F_GetFieldAsDouble_CPL().
        //---------------------------------------------------------------------- 
        public double GetFieldAsDouble(int iField)
        {
            // Uses the same special-field mapping as GetFieldAsInteger: with 3 fields, iField 3
            // returns the FID as a double and any higher index returns 0.
            int tempiField = iField - poDefn.GetFieldCount();
            OGRFieldDefn poFDefn;
            if (tempiField >= 0)//special fields
            {
                switch (tempiField)
                {
                    case GlobalVariable.SPF_FID:
                        return GetFID(); 
                    default:
                        return 0;
                }
            }
	        else//regular field
            {
                poFDefn = this.poDefn.GetFieldDefn(iField);
                if (poFDefn == null && iField!=-1)
                {
                    CPLErrorClass._CPLAssert("poFDefn != null || iField == -1 ", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                }
                if (poFDefn == null)
                    return 0.0;
                if (!IsFieldSet(iField))
                    return 0.0;
                // An Integer slot is widened to double. Date, list and binary types give 0.0.
                if (poFDefn.GetType() == OGRFieldType.OFTReal)
                    return pauFields[iField].Real;
                else if (poFDefn.GetType() == OGRFieldType.OFTInteger)
                    return pauFields[iField].Integer;
                else if (poFDefn.GetType() == OGRFieldType.OFTString)
                {
                    if (pauFields[iField].Str == null)
                        return 0.0;
                    return Convert.ToDouble(pauFields[iField].Str);
                }
                else
                    return 0.0;
            }
        }

        //----------------------------------------------------------------------
        // GetFieldAsString()
        //Fetch field value as string.
        //The value is returned as a string regardless of the field type.
        //This method is the same as the C function OGR_F_GetFieldAsString_CPL().
        //---------------------------------------------------------------------- 
        public string GetFieldAsString(int iField)
        {
            string resultString=null;
            
            // Cleared first so that after each call it holds this call's formatted text or null.
            // The branches that build new text store it here, but the geometry name, style and
            // trimmed-string branches return without setting it.
            m_pszTmpFieldValue = null;

            int tempiField = iField - poDefn.GetFieldCount();
	        if (tempiField >= 0)
	        {
                switch (tempiField)
                {
                    case GlobalVariable.SPF_FID:
                        // The FID is formatted with the default format and copied character by
                        // character into resultString, so FID -1 yields -1 as text.
                        string valueBuffer = string.Format("{0}",this.GetFID());
                        for (int i = 0; i < valueBuffer.Length; i++)
                        {
                            resultString = resultString + valueBuffer[i];
                        }
                        m_pszTmpFieldValue = resultString;
                        return resultString;
                    // Returns the geometry's type name, or null when no geometry is set.
                    case GlobalVariable.SPF_OGR_GEOMETRY:
                        if (poGeometry != null)
                            return poGeometry.getGeometryName();
                        else
                            return null;
                    // The base GetStyleString always returns null, so this case yields text only
                    // in subclasses that override it.
                    case GlobalVariable.SPF_OGR_STYLE:
                        if (this.GetStyleString() == null)
                            return null;
                        return GetStyleString();
                    case GlobalVariable.SPF_OGR_GEOM_WKT:
                        if (this.poGeometry == null)
                            return null;
                        // exportToWkt writes its text into m_pszTmpFieldValue through ref. Any
                        // result other than OGRERR_NONE makes this method return null.
                        if (poGeometry.exportToWkt(ref m_pszTmpFieldValue)== OGRErr.OGRERR_NONE)return m_pszTmpFieldValue;
                        else          return null;
                    default:
                        return null;
                }
            }
	        else//regular field
            {
                OGRFieldDefn poFDefn = this.poDefn.GetFieldDefn(iField);
                // As in the numeric getters, an index with no definition asserts unless it is -1
                // and then returns null. An unset field also returns null rather than empty text.
                if (poFDefn == null && iField!=-1)
                { 
                    CPLErrorClass._CPLAssert("poFDefn != null || iField == -1 ", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                }
                if (poFDefn == null)
                    return null;
                if (!IsFieldSet(iField))
                    return null;
                if (poFDefn.GetType() == OGRFieldType.OFTString)
                {
                    if (pauFields[iField].Str == null)
                        return null;
                    // Trim removes leading and trailing white space, so stored text with padding
                    // comes back without it while the slot keeps the padded text.
                    return pauFields[iField].Str.Trim();
                }
                else if (poFDefn.GetType() == OGRFieldType.OFTInteger)
                {
                    // The D format gives plain decimal digits with a leading minus for negatives,
                    // so -42 gives -42.
                    string valueBuffer = string.Format("{0:D}", pauFields[iField].Integer);
                    resultString = valueBuffer;
                    m_pszTmpFieldValue =resultString;
                    return resultString;
                }
                else if (poFDefn.GetType() == OGRFieldType.OFTReal)
                {
                    string tempString = null;
                    string fmtString;
                    // A nonzero width selects a fixed pattern with as many zeros after the point
                    // as the precision. Width 10, precision 3 and value 3.14159 build {0:0.000},
                    // give 3.142 and pad left to five spaces plus 3.142. Width 0 uses up to 15
                    // significant digits.
                    if (poFDefn.GetWidth() != 0)
                    {
                        tempString = "";
                        for (int i = 0; i < poFDefn.GetPrecision(); i++)
                            tempString += "0";
                        fmtString = string.Format("0.{0}", tempString);
                        fmtString = "{0:" + fmtString + "}";
                    }
                    else
                    {
                        fmtString = "{0:g15}";
                    }
                    // PadLeft only adds spaces, so text longer than the width is returned whole
                    // and never cut.
                    resultString = string.Format(fmtString,
                                             pauFields[iField].Real).PadLeft(poFDefn.GetWidth());
                    m_pszTmpFieldValue = resultString;
                    return resultString;
                }
                else if (poFDefn.GetType() == OGRFieldType.OFTDateTime)
                {

                    // Alignments such as {0,4} and {1,2} pad with spaces, not zeros, so a
                    // one-digit month, day, hour, minute or second appears with a leading space.
                    resultString = string.Format("{0,4}/{1,2}/{2,2} {3,2}:{4,2}:{5,2}", pauFields[iField].Date.Year, pauFields[iField].Date.Month,
                             pauFields[iField].Date.Day, pauFields[iField].Date.Hour, pauFields[iField].Date.Minute, pauFields[iField].Date.Second);
                    
                    // TZFlag values of 0 and 1 add no zone suffix. Larger values encode the offset
                    // as 100 plus a signed count of 15-minute steps.
                    if (pauFields[iField].Date.TZFlag > 1)
                    {
                        int TZHours;
                        int TZMinutes;

                        // Convert the timezone from units of 15' to minutes 
                        int nOffset = (int)((pauFields[iField].Date.TZFlag - 100)) * 15;

                        // Integer division truncates toward zero, so the hours keep the offset's
                        // sign and the minutes are taken as an absolute remainder. TZFlag 104
                        // gives 60 minutes, hours 1, minutes 0 and the suffix + 1. TZFlag 94 gives
                        // -90 minutes, hours -1 and minutes 30, which after the sign step becomes
                        // - 1 30.
                        TZHours = nOffset / 60;
                        TZMinutes = (int)System.Math.Abs((nOffset - TZHours * 60));

                        // The sign is written separately and the hours are made positive because
                        // offsets under an hour have TZHours 0, which alone would lose the sign.
                        // TZFlag 98 gives -30 minutes and the suffix - 0 30.
                        if (nOffset < 0)
                        {
                            resultString = resultString + "-";
                            TZHours = (int)System.Math.Abs(TZHours);
                        }
                        else
                        {
                            resultString = resultString + "+";
                        }
                        if (TZMinutes == 0)
                        {
                           resultString += string.Format("{0,2}", TZHours);
                        }
                        else
                        {
                            resultString += string.Format("{0,2} {1,2}", TZHours, TZMinutes);
                        }
                    }
                    m_pszTmpFieldValue = resultString;
                    return resultString;
                }
                else if (poFDefn.GetType() == OGRFieldType.OFTDate)
                {
                    // Uses the same space-padded year/month/day layout as the date part of the
                    // OFTDateTime branch.
                    resultString = string.Format("{0,4}/{1,2}/{2,2}", pauFields[iField].Date.Year,
                                pauFields[iField].Date.Month, pauFields[iField].Date.Day);
                    m_pszTmpFieldValue = resultString;
                    return resultString;
                }
                else if (poFDefn.GetType() == OGRFieldType.OFTTime)
                {

                    // Uses the same space-padded hour:minute:second layout as the OFTDateTime
                    // branch, with no zone suffix.
                    resultString = string.Format("{0,2}:{1,2}:{2,2}", pauFields[iField].Date.Hour,
                                 pauFields[iField].Date.Minute, pauFields[iField].Date.Second);
                    m_pszTmpFieldValue = resultString;
                    return resultString;
                }
                else if (poFDefn.GetType() == OGRFieldType.OFTIntegerList)
                {
                    resultString = null;
                    string pszItemFormat =null;
                    int nCount = pauFields[iField].IntegerList.Count;

                    // The output is an opening parenthesis, the item count, a colon, the items
                    // joined by commas and a closing parenthesis. The list 1, 2, 3 gives
                    // (3:1,2,3), and an empty list gives (0:).
                    resultString =string.Format("({0}:",nCount);

                    int i = 0;
                    for (; i < nCount; i++)
                    {
                        pszItemFormat = string.Format("{0}",  pauFields[iField].IntegerList[i]);
                        // This test is true only when the int sum wraps past int.MaxValue. When
                        // the loop stops there, i stays below nCount and the text ends with ,...)
                        // instead of ).
                        if (resultString.Length + pszItemFormat.Length + 6 < resultString.Length)
                        {
                            break;
                        }

                        if (i > 0)
                        {
                            resultString += ",";
                        }

                        resultString += pszItemFormat;
                    }

                    if (i < nCount)
                    {
                        resultString += ",...)";
                    }
                    else
                    {
                        resultString += ")";
                    }
                    m_pszTmpFieldValue = resultString;
                    return resultString;
                }
                else if (poFDefn.GetType() == OGRFieldType.OFTRealList)
                {
                    resultString = null;
                    string pszItemFormat = null;
                    string pszTmp =null;
                    int nCount = this.pauFields[iField].RealList.Count;

                    // With a width, each item is fixed-point with the precision as decimal places,
                    // right-aligned to the width: width 8 and precision 2 turn 1.5 into four
                    // spaces plus 1.50. Without a width, each item is right-aligned to 16
                    // characters in the default format.
                    if (poFDefn.GetWidth() != 0)
                    {
                        pszItemFormat = "{0," + poFDefn.GetWidth() + ":F" + poFDefn.GetPrecision() + "}";
                    }
                    else
                    {
                        pszItemFormat = "{0,16}";
                    }

                    // Uses the same count-colon-items layout as the integer list, so 1.5 and 2 at
                    // width 8 and precision 2 give (2:    1.50,    2.00).
                    resultString =string.Format("({0}:",nCount);

                    int i = 0;
                    for (; i < nCount; i++)
                    {
                        pszTmp  =string.Format(pszItemFormat, this.pauFields[iField].RealList[i]);
 
                        if (resultString.Length + pszTmp.Length + 6 < resultString.Length)
                        {
                            break;
                        }

                        if (i > 0)
                        {
                            resultString += ",";
                        }

                        resultString += pszTmp;
                    }

                    if (i < nCount)
                    {
                        resultString += ",...)";
                    }
                    else
                    {
                        resultString += ")";
                    }
                    m_pszTmpFieldValue = resultString;
                    return resultString;
                }
                else if (poFDefn.GetType() == OGRFieldType.OFTStringList)
                {
                    // Items are appended as stored, with no quoting or escaping, so an item that
                    // contains a comma looks like two items. A null item throws at the Length
                    // test.
                    int nCount = this.pauFields[iField].StringList.Count;
                    string pszTmp = null;
                    resultString = string.Format("({0}:", nCount);

                    int i = 0;
                    for (; i < nCount; i++)
                    {
                       pszTmp = this.pauFields[iField].StringList[i];

                       if (resultString.Length + pszTmp.Length + 6 < resultString.Length)
                        {
                            break;
                        }

                        if (i > 0)
                        {
                            resultString += ",";
                        }
                        resultString += pszTmp;
                    }

                    if (i < nCount)
                    {
                        resultString += ",...)";
                    }
                    else
                    {
                        resultString += ")";
                    }
                    m_pszTmpFieldValue = resultString;
                    return resultString;
                }
                else if (poFDefn.GetType() == OGRFieldType.OFTBinary)
                {
                    int nCount = this.pauFields[iField].Binary.Count;
                    // The cap keeps 2 * nCount within the int range for the Substring below, since
                    // each byte becomes two hex characters.
                    if (nCount > int.MaxValue / 2 - 4) nCount = int.MaxValue / 2 - 4;

                    string pszHex = CPLString.CPLBinaryToHex(nCount, this.pauFields[iField].Binary.ToArray());
                    // Takes exactly two characters per counted byte from the hex text, so 3 bytes
                    // give 6 characters.
                    resultString = pszHex.Substring(0, 2 * nCount);

                    // When the cap has shortened nCount, the hex text is dropped and only ... is
                    // returned.
                    if (nCount < this.pauFields[iField].Binary.Count)
                    {
                        resultString = "...";
                    }

                    pszHex = null;
                    m_pszTmpFieldValue = resultString;
                    return resultString;
                }
                else 
                    return null;
            }
        }

        public string GetFieldAsString(string pszFName)
        {
            // The index that comes back from the name lookup goes through the same regular and
            // special-field handling as the int overload.
            return this.GetFieldAsString(this.GetFieldIndex(pszFName));
        }

        //----------------------------------------------------------------------
        // SetField( int nValue )
        //Set field to integer value.
        //This method is the same as the C function OGR_F_SetFieldInteger_CPL().
        //---------------------------------------------------------------------- 
        public void SetField(int iField, int nValue)
        {
            // Stores the integer according to the declared type. An Integer field keeps it as is,
            // a Real field stores it widened (7 becomes 7.0) and a String field stores decimal
            // text. Any other type leaves the slot and its Set flag untouched. This setter has no
            // special-field mapping.
            OGRFieldDefn fieldDefinition = poDefn.GetFieldDefn(iField);
            if (fieldDefinition == null && iField!=-1)
            { 
                  CPLErrorClass._CPLAssert("poFDefn != null || iField == -1 ", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }
            if (fieldDefinition == null)
                return;

            if (fieldDefinition.GetType() == OGRFieldType.OFTInteger)
            {
                this.pauFields[iField].Integer = nValue;
                this.pauFields[iField].Set = true;
            }
            else if (fieldDefinition.GetType() == OGRFieldType.OFTReal)
            {
                this.pauFields[iField].Real = nValue;
                this.pauFields[iField].Set = true;
            }
            else if (fieldDefinition.GetType() == OGRFieldType.OFTString)
            {
                this.pauFields[iField].Str = string.Format("{0}", nValue);
                this.pauFields[iField].Set = true;
            }
        }

        //----------------------------------------------------------------------
        // SetField( double dfValue )
        //Set field to double value.
        //This method is the same as the C function OGR_F_SetFieldDouble_CPL().
        //---------------------------------------------------------------------- 
        public void SetField(int iField, double dfValue)
        {
            // An Integer field gets the double truncated toward zero, so 2.9 becomes 2. A String
            // field gets it right-aligned in 16 characters, so 2.5 becomes 13 spaces followed by
            // 2.5. Other types are ignored.
            OGRFieldDefn poFDefn = poDefn.GetFieldDefn(iField);
            if (poFDefn == null && iField!=-1)
            { 
                CPLErrorClass._CPLAssert("poFDefn != null || iField == -1 ", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }
            if (poFDefn == null)
                return;

            if (poFDefn.GetType() == OGRFieldType.OFTReal)
            {
                this.pauFields[iField].Real = dfValue;
                pauFields[iField].Set = true;
            }
            else if (poFDefn.GetType() == OGRFieldType.OFTInteger)
            {
                this.pauFields[iField].Integer = (int)dfValue;
                pauFields[iField].Set = true;
            }
            else if (poFDefn.GetType() == OGRFieldType.OFTString)
            {
                this.pauFields[iField].Str = string.Format("{0,16}", dfValue);
                pauFields[iField].Set = true;
            }

        }

        //----------------------------------------------------------------------
        // SetField( string pszValue )
        //Set field to string value.
        //---------------------------------------------------------------------- 
        public void SetField(int iField, string pszValue)
        {
            OGRFieldDefn poFDefn = poDefn.GetFieldDefn(iField);
            if (poFDefn == null && iField!=-1)
            { 
                CPLErrorClass._CPLAssert("poFDefn != null || iField == -1 ", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }
            if (poFDefn == null)
                return;

            // A String field takes the reference as given, so null is stored and marked set, and
            // GetFieldAsString then returns null for it.
            if (poFDefn.GetType() == OGRFieldType.OFTString)
            {
                this.pauFields[iField].Str = pszValue;
                this.pauFields[iField].Set = true;
            }
            else if (poFDefn.GetType() == OGRFieldType.OFTInteger)
            {
                double integer;
                // Integer text is parsed as a double with the current culture and then truncated,
                // so 12.9 stores 12. Text that fails to parse, null included, stores 0 but still
                // marks the field set.
                if (double.TryParse(pszValue, out integer))
                {
                    this.pauFields[iField].Integer = (int)integer;
                }
                else
                {
                    this.pauFields[iField].Integer = 0;
                }
                pauFields[iField].Set = true;
            }
            else if (poFDefn.GetType() == OGRFieldType.OFTReal)
            {
                double real;
                // Text that fails to parse, null included, stores NaN and still marks the field
                // set, so IsFieldSet cannot tell it from a parsed value.
                if (double.TryParse(pszValue, out real))
                {
                     this.pauFields[iField].Real = real;
                }
                else
                {
                    this.pauFields[iField].Real = double.NaN;
                }
                this.pauFields[iField].Set = true;
            }
            else if (poFDefn.GetType() == OGRFieldType.OFTDate ||
                     poFDefn.GetType() == OGRFieldType.OFTTime ||
                     poFDefn.GetType() == OGRFieldType.OFTDateTime)
            {
                // The text is parsed into a fresh OGRField. On success that object replaces the
                // whole slot, and on failure the old value and Set flag stay as they were.
                OGRField newvalue = new OGRField();
                if (OGRUtils.OGRParseDate(pszValue, newvalue, 0))
                {
                    this.pauFields[iField] = newvalue;
                    pauFields[iField].Set = true;
                }
            }
        }

        //----------------------------------------------------------------------
        // SetField( OGRField puValue )
        //Set field from another field value.
        //---------------------------------------------------------------------- 
        public void SetField(int iField, OGRField puValue)
        {
            OGRFieldDefn poFDefn = poDefn.GetFieldDefn(iField);
            if (poFDefn == null && iField!=-1)
            { 
                CPLErrorClass._CPLAssert("poFDefn != null || iField == -1", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }
            if (poFDefn == null)
                return;

            // Each branch reads only the source member that matches this field's declared type,
            // whatever type the source was filled as. An unset source clears the Set flag but
            // leaves the old value in the slot.
            if (poFDefn.GetType() == OGRFieldType.OFTString)
            {
                if (puValue.Set)
                {
                    pauFields[iField].Set = true;
                    pauFields[iField].Str = puValue.Str;
                }
                else
                {
                    pauFields[iField].Set = false;
                }
            }
            else if (poFDefn.GetType() == OGRFieldType.OFTInteger)
            {
                if (puValue.Set)
                {
                    pauFields[iField].Integer = puValue.Integer;
                    pauFields[iField].Set = true;
                }
                else
                {
                    pauFields[iField].Set = false;
                }
            }
            else if (poFDefn.GetType() == OGRFieldType.OFTReal)
            {
                if (puValue.Set)
                {
                    pauFields[iField].Real = puValue.Real;
                    pauFields[iField].Set = true;
                }
                else
                {
                    pauFields[iField].Set = false;
                }
            }
            else if (poFDefn.GetType() == OGRFieldType.OFTDate ||
                     poFDefn.GetType() == OGRFieldType.OFTTime ||
                     poFDefn.GetType() == OGRFieldType.OFTDateTime)
            {
                if (puValue.Set)
                {
                    // Stores the result of puValue.Date.Clone() rather than the source date object
                    // itself.
                    pauFields[iField].Date =(OGRField_Date) puValue.Date.Clone();
                    pauFields[iField].Set = true;
                }
                else
                {
                    pauFields[iField].Set = false;
                }
            }
            else if (poFDefn.GetType() == OGRFieldType.OFTIntegerList ||
                     poFDefn.GetType() == OGRFieldType.OFTRealList ||
                     poFDefn.GetType() == OGRFieldType.OFTRealList ||
                     poFDefn.GetType() == OGRFieldType.OFTStringList ||
                     poFDefn.GetType() == OGRFieldType.OFTBinary)
            {
                if (puValue.Set)
                {
                    // The slot itself is replaced by puValue.Clone(), so a reference obtained
                    // earlier from GetRawFieldRef no longer points at this field's slot.
                    pauFields[iField] =(OGRField) puValue.Clone();
                }
                else
                {
                    pauFields[iField].Set = false;
                }
            }
        }
    
        //Fetch feature identified by this feature.
        //This method is the same as the C function OGR_F_GetFID_CPL().
        public long GetFID()
        {
            return nFID;
        }

        //Set the feature identifier.This method is the same as the C function OGR_F_SetFID_CPL().
        public virtual OGRErr SetFID(long nFID)
        {
            // Any long is accepted without a uniqueness or range test. GetFieldAsInteger later
            // narrows it to int.
            this.nFID = nFID;
            return OGRErr.OGRERR_NONE;
        }

        //Fetch style string for this style .
        public virtual string GetStyleString()
        {
            return null;
        }

        //Set feature style string.
        //This method operate exactly as the C OGR_F_SetStyleString_CPL() function.
        public virtual void SetStyleString( string pszString)
        {
            // The old string is dropped first, so passing null leaves no style stored. This
            // class's own GetStyleString never reads this field.
            if (m_pszStyleString != null)
            {
                m_pszStyleString = null;
            }

            if (pszString != null)
               this.m_pszStyleString = pszString;
        }
        //private members
        //OGRFeatureDefn for it
        private long nFID;
        /// <summary>
        /// The same instance is shared with every feature cloned from this one, and its field count
        /// fixes the length of pauFields.
        /// </summary>
        private OGRFeatureDefn poDefn;
        private OGRGeometry poGeometry;
        /// <summary>
        /// Holds one slot per definition field, in the same order. Setters either update a slot in
        /// place or replace it with another OGRField object.
        /// </summary>
        private List<OGRField> pauFields;
        protected string m_pszStyleString;//feature style
        protected string m_pszTmpFieldValue;//temp field value,used for GetFieldAsString()
    }
}
