//**********************************************************
// Description: Some common methods for all projection.
//**********************************************************
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Shared math and parsing routines. Routines in this class assign pj_Error only when something
    /// fails, so a caller should start it at 0 and check it afterwards.
    /// </summary>
    internal static class ComFunc
    {
		#region Private Properties
		private static readonly double EPS = 1e-11;
		#endregion

		#region Public Methods
		/// <summary>
        /// Adjusts longitude(radians) to -180-180 range
        /// </summary>
        /// <param name="lon">Longitude(radians)</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static double Adjlon( double lon, ref int pj_Error )
        {
            // Values already within SPI are returned unchanged. Example: lon = 4 gives l = 7.1416,
            // floor(7.1416 / 6.2832) = 1, l = 0.8584, and the result is 0.8584 - 3.1416 = -2.2832.
            if( DataConst.SPI >= MyMath.Abs( lon, ref pj_Error ) ) return (lon);
            double l = lon + DataConst.ONEPI;   //get longitude after adjusting
            l -= DataConst.TWOPI * MyMath.Floor( l / DataConst.TWOPI );
            l -= DataConst.ONEPI;
            return (l);
        }



        /// <summary>
        /// Computes the value of M which is the distance from the equator to latitude phi(Meridional distance)
        /// Maps from Latitude to Meridional Distance
        /// </summary>
        /// <param name="phi">latitude(xy.y)</param>
        /// <param name="sphi">sine of phi</param>
        /// <param name="cphi">cosine of phi</param>
        /// <param name="en">The coefficients from pj_enfn</param>
        internal static double pj_mlfn( double phi, double sphi, double cphi, double[] en )
        {
            // After these two lines cphi holds sin*cos and sphi holds sin squared, so the return
            // is a polynomial in sin squared in nested form. en must have at least 5 entries, as
            // pj_enfn builds.
            cphi *= sphi;
            sphi *= sphi;
            return (en[0] * phi - cphi * ( en[1] + sphi * ( en[2] + sphi * ( en[3] + sphi * en[4] ) ) ));
        }



        /// <summary>
        /// Calculate Arc sine of a value
        /// </summary>
        /// <param name="v">argument value</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static double aasin( double v, ref int pj_Error )
        {
            double a;

            // Values slightly above 1 from rounding are clamped to plus or minus HALFPI without
            // error. Beyond ONE_TOL, -19 is set, but the clamped value is still returned.
            if( ( a = MyMath.Abs( v, ref pj_Error ) ) >= 1.0 )
            {       //asin argument too large
                if( a > DataConst.ONE_TOL ) pj_Error = -19;

                if( v < 0.0 ) return -DataConst.HALFPI;
                return DataConst.HALFPI;
            }
            return MyMath.Asin( v, ref pj_Error );
        }



        /// <summary>
        /// Computes the value of phi(Latitude) given the meridional distance
        /// from Meridional Distance to Latitude
        /// </summary>
        /// <param name="arg">arg meridional distance</param>
        /// <param name="es">The eccentricity of the ellipsoid squared</param>
        /// <param name="en">The coefficients from pj_enfn</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static double pj_inv_mlfn( double arg, double es, double[] en, ref int pj_Error )
        {
            double s, t, phi;
            // Newton iteration starting from phi = arg. Each step is (M(phi) - arg) * (1 -
            // es*sin^2)^1.5 / (1 - es). If MAX_ITER steps run without reaching EPS, the last phi
            // is returned and no error code is set.
            double k = 1.0 / ( 1.0 - es );

            phi = arg;
            for( int i = DataConst.MAX_ITER; i > 0; --i )
            { /* rarely goes over 2 iterations */
                s = MyMath.Sin( phi, ref pj_Error );
                t = 1.0 - es * s * s;
                t = ( pj_mlfn( phi, s, MyMath.Cos( phi, ref pj_Error ), en ) - arg ) * ( t * MyMath.Sqrt( t, ref pj_Error ) ) * k;
                phi -= t;
                if( MyMath.Abs( t, ref pj_Error ) < EPS ) return phi;
            }

            //failure converge
            return phi;
        }



        /// <summary>
        /// Determine the coefficents for "pj_mlfn" function
        /// </summary>
        /// <param name="es">The eccentricity of the ellipsoid</param>
        internal static double[] pj_enfn( double es )
        {
            double t;
            // en[0] multiplies phi in pj_mlfn; en[1] to en[4] weight the successive powers of sin
            // squared.
            double[] en = new double[ DataConst.EN_SIZE ];

            //coefficent for the items of "pj_mlfn" function
            en[0] = DataConst.C00 - es * ( DataConst.C02 + es * ( DataConst.C04 + es * ( DataConst.C06 + es * DataConst.C08 ) ) );
            en[1] = es * ( DataConst.C22 - es * ( DataConst.C04 + es * ( DataConst.C06 + es * DataConst.C08 ) ) );
            en[2] = ( t = es * es ) * ( DataConst.C44 - es * ( DataConst.C46 + es * DataConst.C48 ) );
            en[3] = ( t = t * es ) * ( DataConst.C66 - es * DataConst.C68 );
            en[4] = t * es * DataConst.C88;
            return (en);
        }


        /// <summary>
        /// Construct a authalic parameter values given an ellipsoid square of eccentricity
        /// </summary>
        /// <param name="es">Eccentricity of ellipsoid</param>
        internal static double[] pj_authset( double es )
        {
            double t;
            double[] APA = new double[ DataConst.APA_SIZE ];
            if( null != APA )
            {
                // Series in es, es squared and es cubed. pj_authlat uses APA[0], APA[1] and APA[2]
                // as the weights of sin 2beta, sin 4beta and sin 6beta.
                APA[0] = es * DataConst.P00;
                t = es * es;
                APA[0] += t * DataConst.P01;
                APA[1] = t * DataConst.P10;
                t *= es;
                APA[0] += t * DataConst.P02;
                APA[1] += t * DataConst.P11;
                APA[2] = t * DataConst.P20;
            }
            return (APA);
        }

        /// <summary>
        /// Compute authalic latitude
        /// </summary>
        /// <param name="beta">Angle</param>
        /// <param name="APA">Authalic parameter values</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static double pj_authlat( double beta, double[] APA, ref int pj_Error )
        {
            // t is 2*beta, so the three terms use 2beta, 4beta and 6beta.
            double t = beta + beta;
            return (beta + APA[0] * MyMath.Sin( t, ref pj_Error ) + APA[1] * MyMath.Sin( t + t, ref pj_Error ) + APA[2] * MyMath.Sin( t + t + t, ref pj_Error ));
        }

        /// <summary>
        /// Forces positive
        /// </summary>
        /// <param name="n">Numerator</param>
        /// <param name="d">denominator</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static double aatan2( double n, double d, ref int pj_Error )
        {
            // When both arguments are below ATOL, this returns 0 instead of passing near-zero
            // values to Atan2.
            if( MyMath.Abs( n, ref pj_Error ) < DataConst.ATOL &&
               MyMath.Abs( d, ref pj_Error ) < DataConst.ATOL ) return 0.0;
            return MyMath.Atan2( n, d, ref pj_Error );
        }

        /// <summary>
        /// Calculate arc cosine of a value
        /// </summary>
        /// <param name="v">argument value</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static double aacos( double v, ref int pj_Error )
        {
            double a;

            // Same pattern as aasin: clamps to PI or 0, and sets -19 only beyond ONE_TOL_Aacos.
            if( ( a = MyMath.Abs( v, ref pj_Error ) ) >= 1.0 )
            {
				// acos argument too large
                if( a > DataConst.ONE_TOL_Aacos ) pj_Error = -19;

                if( v < 0.0 ) return DataConst.PI;
                else return 0.0;
            }
            return MyMath.Acos( v, ref pj_Error );
        }



        /// <summary>
        /// Computes the confomal latitude 
        /// </summary>
        /// <param name="sinphi">The sine of latitude</param>
        /// <param name="e">The eccentricity of the ellipsoid</param>
        /// <param name="one_es">The (1 - E*E) value</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static double pj_qsfn( double sinphi, double e, double one_es, ref int pj_Error )
        {
            double con;
            // Below EPS07 the ellipsoid is treated as a sphere. 2*sinphi is the limit of the
            // expression as e approaches 0.
            if( e >= DataConst.EPS07 )
            {
                con = e * sinphi;
                return ( one_es * ( sinphi / ( 1.0 - con * con ) - ( 0.5 / e ) * MyMath.Log( ( 1.0 - con ) / ( 1.0 + con ), ref pj_Error ) ) );
            }
            else return ( sinphi + sinphi );
        }

        /// <summary>
        /// Acsending Square Root
        /// </summary>
        /// <param name="v">arg for squre root</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static double asqrt( double v, ref int pj_Error )
        {
            // Zero or negative input returns 0 instead of a square root of a negative value.
            if( v <= 0.0 ) return 0.0;
            return MyMath.Sqrt( v, ref pj_Error );
        }

        /// <summary>
        /// Compute function m
        /// </summary>
        /// <param name="sinphi">sine of latitude</param>
        /// <param name="cosphi">cosine of latitude</param>
        /// <param name="es">es</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static double pj_msfn( double sinphi, double cosphi, double es, ref int pj_Error )
        {
                // Needs es*sin^2 below 1 for a real root; that holds for any es in the range 0 to
                // below 1.
                return cosphi / MyMath.Sqrt( 1.0 - es * sinphi * sinphi, ref pj_Error );
        }


        /// <summary>
        /// Compute the small t function
        /// </summary>
        /// <param name="phi">latitude</param>
        /// <param name="sinphi">sine of latitude</param>
        /// <param name="e">e</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static double pj_tsfn( double phi, double sinphi, double e, ref int pj_Error )
        {
            // sinphi now holds e*sin(phi), which is used in the Pow base.
            sinphi *= e;

            return ( MyMath.Tan( .5 * ( DataConst.HALFPI - phi ), ref pj_Error ) /
                        MyMath.Pow( ( 1.0 - sinphi ) / ( 1.0 + sinphi ), 0.5 * e, ref pj_Error ) );
        }


        /// <summary>
        /// Calculate the latitude angle, phi2
        /// </summary>
        /// <param name="ts">small t</param>
        /// <param name="e">The angle squre</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static double pj_phi2( double ts, double e, ref int pj_Error )
        {
            double eccnth = 0.5 * e;
            // The spherical value is the first guess. The loop corrects it for eccentricity.
            double phi = DataConst.HALFPI - 2 * MyMath.Atan( ts, ref pj_Error );
            double con, dphi;

            // the argument maximum iterations
            int i = DataConst.NITER_Phi2;

            do
            {
                con = e * MyMath.Sin( phi, ref pj_Error );
                dphi = DataConst.HALFPI - 2 * MyMath.Atan( ts * ( MyMath.Pow( ( 1.0 - con ) / ( 1.0 + con ), eccnth, ref pj_Error ) ), ref pj_Error ) - phi;
                phi += dphi;
            } while( MyMath.Abs( dphi, ref pj_Error ) > DataConst.EPS10 && ( --i ) > 0 );

            // The loop can leave i at 0 only when the iteration count ran out, because the
            // convergence test short-circuits before --i. In that case -18 is set, but phi is
            // still returned.
            if( i <= 0 ) pj_Error = -18;

            return phi;
        }

        /// <summary>
        /// Get the parameter values from the configuration file
        /// </summary>
        /// <param name="paras">The paramter names in configuration file</param>
        /// <param name="param">The array of parameter</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal static ParaValue GetParam( Dictionary<string, string> paras, string param, ref int pj_Error )
        {
            // Every field starts at a neutral value; only the field matching the type code is
            // changed.
            ParaValue pvalue = new ParaValue( );
            pvalue.t = false;
            pvalue.f = 0f;
            pvalue.i = 0;
            pvalue.s = "";
            // The first character of param is a type code and the rest is the key. Example: "rabc"
            // means type 'r', key "abc".
            char opt_c = char.Parse(param.Substring( 0, 1 ));   //Get the first char in param string
            string param_name = param.Substring( 1 );            //The parameter name
            if( paras.ContainsKey( param_name ) )
            {
                //If existed the parameter value in configuration file
                char opt_v = (paras[param_name]).ToCharArray( )[0];
                switch( opt_c )
                {
                    // 't' is a presence flag: any stored value counts as true.
                    case 't':
                        pvalue.t = true;
                        pvalue.i = 1;
                        break;
                    case 'i':
                        pvalue.i = int.Parse( paras[param_name], CultureInfo.InvariantCulture );
                        break;
                    case 'd':
                        pvalue.f = double.Parse( paras[param_name], CultureInfo.InvariantCulture );
                        break;
                    // Angle text is parsed by Dmstor, which may set -16.
                    case 'r':
                        pvalue.f = Dmstor( paras[param_name], ref pj_Error );
                        break;
                    case 's':
                        pvalue.s = paras[param_name];
                        break;
                    case 'b':       //boolean value
                        switch( opt_v )
                        {
                            case 'F':
                            case 'f':
                                pvalue.i = 0;
                                break;
                            case 'T':
                            case 't':
                            // A blank first character counts as true.
                            case ' ':
                                pvalue.i = 1;
                                break;
                            default:
                                // Any other first character sets -8 and gives false.
                                pj_Error = -8;
                                pvalue.i = 0;
                                break;
                        }
                        break;
                    case 'c':
                        break;
                }
            }
            else
            {
                switch( opt_c )
                {
                    case 't':
                        pvalue.t = false;
                        break;
                    case 'b':
                    case 'i':
                        pvalue.i = 0;
                        break;
                    case 'd':
                    case 'r':
                        pvalue.f = 0f;
                        break;
                    case 's':
                        // A missing 's' key gives "0", not the empty default.
                        pvalue.s = "0";
                        break;
                    case 'c':
                        break;
                }
            }
            return pvalue;
        }

		#region The side method of GetParam( )
		/// <summary>
		/// Get the value from the angle string
		/// </summary>
		/// <param name="p">The angle string</param>
		/// <param name="pj_Error">A error code: 0 represents has no error.</param>
		internal static double Dmstor( string p, ref int pj_Error )
		{
			double[] fac4D = new double[] { 0.0174532925199433, 0.0002908882086657216, 4.84813681109536e-06 };
			char sym;						//The opertion symbol
			int i;
			int j = 0;                      //The default value for degree, minute and second
			double v = 0f;                  //The returned angle
			double t = double.PositiveInfinity;		
			string handleStr = p.Trim();
			List<string> dimsSym = new List<string>();
			//specifies the sign in radians 
			sym = (handleStr.ToCharArray( ))[0];
			if( sym == '+' || sym == '-' ) handleStr = handleStr.Substring( 1 );
			else sym = '+';
			v = 0;
			// j is the lowest unit slot still allowed. Each pass sets i to the slot it used, and j
			// = i + 1, so units must appear in increasing order; i = 4 ends the loop. Example:
			// "10d30'" adds 10*fac4D[0] and then 30*fac4D[1].
			for( j = 0; j < 3; j = i + 1 )
			{
				// Numbers and the "empty" are valid
				if( String.IsNullOrEmpty( handleStr ) )
				{
					break;
				}
				if( ( ( '0' > ( handleStr.ToCharArray( ) )[0] ) || ( '9' < ( handleStr.ToCharArray( ) )[0] ) ) && ( '.' != ( handleStr.ToCharArray( ) )[0] ) )
				{
					break;
				}
				// proj_strtod returns the leading number and puts the remaining text back into
				// handleStr.
				if( ( t = proj_strtod( handleStr, out handleStr ) ) == double.PositiveInfinity )
					return t;	//A overflow occurred

				// A bare number at the end uses the factor for the current slot j.
				if( String.IsNullOrEmpty( handleStr ) )
				{
					v += t * fac4D[j];
					i = 4;
					continue;
				}

				switch( handleStr.ToCharArray( )[0] )
				{
					case 'D':
					case 'd':
						i = 0;
						break;
					case '\'':
						i = 1;
						break;
					case '"':
						i = 2;
						break;
					case 'R':
					case 'r':
						// An 'r' suffix takes the number as it stands and is only allowed as the
						// first component; otherwise -16 is set and PositiveInfinity is returned.
						if( 0 != j )
						{
							pj_Error = -16;
							return double.PositiveInfinity;
						}
						handleStr = handleStr.Substring( 1 );
						v = t;
						i = 4;
						continue;
					default:
						// Any other character ends parsing. The number uses slot j, and the
						// character is left for the postfix sign check.
						v += t * fac4D[j];
						i = 4;
						continue;
				}
				// A unit earlier than one already read, as in "10'5d", sets -16.
				if( i < j )
				{
					pj_Error = -16;
					return double.PositiveInfinity;
				}

				v += t * fac4D[i];
				handleStr = handleStr.Substring( 1 );
			}

			if( !String.IsNullOrEmpty( p ) )
			{
				// When p ends in a character found in DataConst.sym, this replaces any leading
				// sign: an index of 4 or more gives minus, and a lower index gives plus.
				char chr = p.ToCharArray( )[p.Length - 1];
				// postfix sign
				if( ( ( '0' > chr ) || ( '9' < chr ) ) && DataConst.sym.IndexOf( chr ) >= 0 )
					sym = DataConst.sym.IndexOf( chr ) >= 4 ? '-' : '+';
			}
			if( '-' == sym ) v = -v;
			return v;
		}

		/// <summary>
		/// Takes the longest prefix made of digits and '.', then parses it with the invariant
		/// culture. The rest goes to tempStr. Signs and exponents are not part of the prefix.
		/// </summary>
		internal static double proj_strtod( string handleStr, out string tempStr )
		{
			char[] strT = handleStr.ToCharArray();

			int i = 0;
			while( i < strT.Length )
			{
				//0123456789 .
				if( ( ( '0' <= strT[i] ) && ( '9' >= strT[i] ) ) || ( '.' == strT[i] ) )
				{

				} else
				{
					break;
				}
				i++;
			}

			string resulStr= handleStr.Substring( 0, i );
			tempStr = handleStr.Substring( i );
			return double.Parse( resulStr, CultureInfo.InvariantCulture );
		}
		#endregion

		#region Get a content in a HTML signal

		/// <summary>
		/// Get the token string in a HTML file lines.
		/// </summary>
		/// <param name="lineStr">Content of a line</param>
		internal static string GetTag( string lineStr )
		{
			string returnStr = string.Empty;
			if( String.IsNullOrEmpty( lineStr ) ) return string.Empty;
			// Only a line that starts with '<' and contains '>' is cut down. Example: "<abc>x"
			// gives "abc"; other lines are returned whole.
			if( lineStr.IndexOf( '<' ) == 0 && 0 < lineStr.IndexOf( '>' ) )
			{
				int startIndex = lineStr.IndexOf( '<' ) + 1;
				int numIndex = lineStr.IndexOf( '>' );
				int indexLength = numIndex - startIndex;
				returnStr = lineStr.Substring( startIndex, indexLength );
			}
			else
			{
				returnStr = lineStr;
			}

			return returnStr;
		}
		#endregion

		#region Get a configuration file stream
		/// <summary>
		/// Open the configuration file stream if the file exists
		/// </summary>
		/// <param name="filePath">The path of the file</param>
		/// <param name="fileAccess">The access mode of the file</param>
		internal static FileStream GetDefaultConfigFile( string filePath, FileAccess fileAccess )
        {
            FileStream fs = null;
            // Returns null when the file does not exist, so callers must check. An IOException is
            // rethrown as a plain Exception carrying only its message.
            if( File.Exists( filePath ) )
            {
                try
                {
					fs = File.Open(filePath, FileMode.Open, fileAccess);
                }
                catch( IOException e )
                {
                    throw new Exception( e.Message );
                }
            }
            return fs;
            
        }
		#endregion

		#region Convert the type on the big or small end byte order
		/// <summary>
		/// Gets the system's endianness. 
		/// </summary>
		/// <returns>"true" means little endian; "false" means big endian. </returns>
		internal static bool IsLSB( )
		{
			bool isLittleEndian = false;
			int i = 1;
			char result = (char) i;
			result >>= 8;
			if( '\0' == result )
				isLittleEndian = true;   // Little Endian
			else
				isLittleEndian = false;  // Big Endian
			return isLittleEndian;
		}

		/// <summary>
		/// Swap n bytes from byte array
		/// </summary>
		/// <param name="data">The byte array</param>
		/// <param name="offsetIndex">The start index in the byte array</param>
		/// <param name="wordSize">The size of a word in bytes</param>
		/// <param name="wordCount">The count of words to swap</param>
		internal static void SwapWords( byte[] data, int offsetIndex, int wordSize, int wordCount )     
		{
			int    i, j;
			byte temp;

			// Reverses byte order within each word, in place. Example: a 4-byte word 0,1,2,3
			// becomes 3,2,1,0. With an odd wordSize the middle byte stays put. offsetIndex +
			// wordSize*wordCount must not exceed the array length.
			for( i = 0; i < wordCount; i++ )
			{
				for( j = 0; j < wordSize / 2; j++ )
				{
					temp = data[offsetIndex + j];
					data[offsetIndex + j] = data[offsetIndex + ( wordSize - j - 1 )];
					data[offsetIndex + ( wordSize - j - 1 )] = temp;
				}

				offsetIndex += wordSize;
			}
		}


		/// <summary>
		/// Convert from the byte array to string in ascII format
		/// </summary>
		/// <param name="characters">byte array</param>
		/// <param name="index">start index</param>
		/// <param name="count">length of the characters</param>
		internal static string ConvertByteArrayToString( byte[] characters,int index, int count )
		{
			// ASCIIEncoding turns bytes above 127 into '?'.
			ASCIIEncoding ascIIEncoding = new ASCIIEncoding();
			string result = ascIIEncoding.GetString(characters,index,count);
			return result;
		}


		internal static int ConvertByteArrayToInt32( byte[] byteArray, int index, int count, ref int pj_Error )
		{
			// Reads little-endian: the byte at index is the lowest. Example: bytes 0x01, 0x02 with
			// count 2 give 1 + 2*256 = 513.
			int result = Convert.ToInt32(byteArray[index]);
			for(int j=1;j<count;j++)
			{
				result +=  unchecked( byteArray[index+j] << ( 8 * j ) );
			}
			return result;
		}


		internal static double ConvertByteArrayToDouble(byte[] byteArray, int index, int count)
		{
			byte[] destination = new byte[count];

			for(int j = 0; j<count; j++)
			{
				destination[j] = byteArray[index+j];
			}
			// BitConverter needs 8 bytes from index 0 and reads them in machine byte order, so
			// count must be at least 8.
			double result = BitConverter.ToDouble(destination,0);
			return result;
		}
		
		#endregion

		#region Get a string based on alphabetical order

		/// <summary>
		/// This method returns the points from param which start with a alphabetical order;
		/// </summary>
		/// <param name="param">handle string</param>
		internal static string GetValidStrByAlphaStart( string param )
		{
			string handleStr = param.Trim();
			// The first character of the untrimmed param decides whether one leading character is
			// dropped from the trimmed text. Example: "+abc" gives "abc".
			char[] chs = param.ToCharArray( 0, param.Length );
			// Remove the symbol in head of string

			if (('A' > chs[0] || 'Z' < chs[0])&&('a' > chs[0] || 'z' < chs[0]))
				handleStr = handleStr.Trim().Substring( 1 );

			return handleStr;
		}
		#endregion

		internal static void SetErrorCode(double x, ref int pj_Error)
		{
			// Only NaN sets code 33; any other value leaves pj_Error unchanged.
			if (Double.IsNaN(x))
			{
				pj_Error = 33;
			}
		}
		#endregion
    }
}
