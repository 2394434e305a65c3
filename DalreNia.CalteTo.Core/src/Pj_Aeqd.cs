/* Azimuthal, Equidistant */

using System;

namespace DalreNia.CalteTo.Core
{
    //See http://proj.maptools.org/gen_parms.html for details
    /// <summary>
    /// Azimuthal, Equidistant
    /// </summary>
	internal class Pj_Aeqd : ProjType
	{
		/// <summary>
		/// These are the sine and cosine of the center latitude phi0, filled by Proj. They are ±1
		/// and 0 at a pole, and 0 and 1 at the equator.
		/// </summary>
		internal double sinph0;
		internal double cosph0;
		/// <summary>
		/// These are the meridian-distance coefficients from pj_enfn, which pj_mlfn and pj_inv_mlfn
		/// use. They are set only when es is nonzero.
		/// </summary>
		internal double[] en;
		/// <summary>
		/// This is the meridian distance at phi0. The tguam forward and inverse routines use it as
		/// their origin offset.
		/// </summary>
		internal double m1;
		internal double n1;
		/// <summary>
		/// This is the meridian distance from pj_mlfn at the pole in polar ellipsoid mode. The
		/// radial distance is |mp - mlfn(phi)|, and mp is negative at the south pole.
		/// </summary>
		internal double mp;
		internal double he;
		internal double g;
		/// <summary>
		/// Proj sets this to N_POLE, S_POLE, EQUIT or OBLIQ, and every forward and inverse routine
		/// branches on it.
		/// </summary>
		internal int mode;
		private static readonly double TOL = 1.0e-14;

        internal Pj_Aeqd( string id, string desc )
		{
            // The sentinel stays in place for any field the chosen mode does not need. For
            // example, n1, he and g remain MinValue in polar mode.
            sinph0 = double.MinValue;
            cosph0 = double.MinValue;
            m1 = double.MinValue;
            n1 = double.MinValue;
            mp = double.MinValue;
            he = double.MinValue;
            g = double.MinValue;
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        #region Initialize
        /// <summary>
        /// Proj must run before Fwd or Inv, because it fills mode, en, m1, mp, n1, he and g on this
        /// instance. It returns null when pj_enfn fails.
        /// </summary>
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
		{
			if( null == pjConsts )
				pjConsts = new PJconsts();
			this.pjConsts = new PJconsts();

			pjConsts.phi0 = ComFunc.GetParam( pjConsts.paras, "rlat_0", ref pj_Error ).f;
			// If phi0 is within EPS10 of ±π/2, polar mode is chosen, and the sign of phi0 picks
			// the pole.
			if( MyMath.Abs( MyMath.Abs( pjConsts.phi0, ref pj_Error ) - DataConst.HALFPI, ref pj_Error ) < DataConst.EPS10 )
			{
				if( pjConsts.phi0 < 0 )
					mode = DataConst.S_POLE;
				else
					mode = DataConst.N_POLE;
				if( pjConsts.phi0 < 0.0 )
					sinph0 = -1.0;
				else
					sinph0 = 1.0;
				cosph0 = 0.0;
			}
			else if( MyMath.Abs( pjConsts.phi0, ref pj_Error ) < DataConst.EPS10 )
			{
				mode = DataConst.EQUIT;
				sinph0 = 0.0;
				cosph0 = 1.0;
			}
			else
			{
				mode = DataConst.OBLIQ;
				sinph0 = MyMath.Sin( pjConsts.phi0, ref pj_Error );
				cosph0 = MyMath.Cos( pjConsts.phi0, ref pj_Error );
			}
			// For a sphere, mode and sinph0/cosph0 are all that is needed.
			if( 0.0 == pjConsts.es )
			{
			}
			else
			{
				en = ComFunc.pj_enfn( pjConsts.es );
				if( null == en )
					return null;
			   // When tguam is set, only m1 is computed and mp, n1, he and g stay unset. Fwd and
			   // Inv read the same flag to pick the guam routines.
			   if( ComFunc.GetParam( pjConsts.paras, "tguam", ref pj_Error ).t )
					m1 = ComFunc.pj_mlfn( pjConsts.phi0, sinph0, cosph0, en );
				else
				{
					switch( mode )
					{
						case DataConst.N_POLE:
							mp = ComFunc.pj_mlfn( DataConst.HALFPI, 1.0, 0.0, en );
							break;
						case DataConst.S_POLE:
							mp = ComFunc.pj_mlfn( -DataConst.HALFPI, -1.0, 0.0, en );
							break;
						case DataConst.EQUIT:
						case DataConst.OBLIQ:
							// Here n1 = 1/sqrt(1 - es·sin²phi0), g = sinph0·e/sqrt(1 - es) and he
							// = cosph0·e/sqrt(1 - es). For phi0 = 0 (EQUIT) this gives n1 = 1, g =
							// 0 and he = e/sqrt(one_es).
							n1 = 1.0 / MyMath.Sqrt( 1.0 - pjConsts.es * sinph0 * sinph0, ref pj_Error );
							g = sinph0 * ( he = pjConsts.e / MyMath.Sqrt( pjConsts.one_es, ref pj_Error ) );
							he *= cosph0;
							break;
					}
				}
			}
			return pjConsts;
		}
		#endregion

		#region for normal spherical case - s_inverse
		private LP s_inverse( XY xy, PJconsts pjConsts, ref int pj_Error )
		{
			LP lp = new LP();
			double cosc, c, rh, sinc;

			// On the unit sphere the radius rh is the angular distance c from the center.
			rh = MyMath.Sqrt( xy.x * xy.x + xy.y * xy.y, ref pj_Error );
			// If c exceeds π by no more than EPS10, it is clamped to π. For example, rh = π +
			// 1e-11 becomes π, while rh = 3.2 sets error -20 and returns the default lp.
			if( ( c = rh ) > DataConst.PI )
			{
				if( c - DataConst.EPS10 > DataConst.PI )
				{
                    pj_Error = -20;
					return lp;
				}
				c = DataConst.PI;
			}
			else if( c < DataConst.EPS10 )
			{
				// At the origin the result is the center itself, which avoids dividing by c below.
				lp.phi = pjConsts.phi0;
				lp.lam = 0.0;
				return lp;
			}
			if( mode == DataConst.OBLIQ || mode == DataConst.EQUIT )
			{
				sinc = MyMath.Sin( c, ref pj_Error );
				cosc = MyMath.Cos( c, ref pj_Error );
				if( mode == DataConst.EQUIT )
				{
					lp.phi = ComFunc.aasin( xy.y * sinc / c, ref pj_Error );
					// x and y are overwritten so they can serve as the atan2 arguments for the
					// longitude.
					xy.x *= sinc;
					xy.y = cosc * c;
				}
				else
				{
					lp.phi = ComFunc.aasin( cosc * sinph0 + xy.y * sinc * cosph0 / c, ref pj_Error );
					xy.y = ( cosc - sinph0 * MyMath.Sin( lp.phi, ref pj_Error ) ) * c;
					xy.x *= sinc * cosph0;
				}
				if( xy.y == 0.0 )
					lp.lam = 0.0;
				else
					lp.lam = MyMath.Atan2( xy.x, xy.y, ref pj_Error );
			}
			else if( mode == DataConst.N_POLE )
			{
				// At a pole the latitude is π/2 minus the distance. The north case negates y,
				// matching s_forward's negated coslam.
				lp.phi = DataConst.HALFPI - c;
				lp.lam = MyMath.Atan2( xy.x, -xy.y, ref pj_Error );
			}
			else
			{
				lp.phi = c - DataConst.HALFPI;
				lp.lam = MyMath.Atan2( xy.x, xy.y, ref pj_Error );
			}
			return lp;
		}
		#endregion

		#region for guam case - e_guam_inv
		/// <summary>
		/// Three fixed passes refine phi, starting from phi0. Each pass inverts the meridian
		/// distance m1 + y - x²/2·tan(phi)·sqrt(1 - es·sin²phi). The longitude then undoes
		/// e_guam_fwd's x = lam·cosphi/sqrt(1 - es·sin²phi).
		/// </summary>
		private LP e_guam_inv( XY xy, PJconsts pjConsts, ref int pj_Error )
		{
			LP lp = new LP();
			double x2, t = 0;
			int i;

			x2 = 0.5 * xy.x * xy.x;
			lp.phi = pjConsts.phi0;
			for( i = 0; i < 3; ++i )
			{
				t = pjConsts.e * MyMath.Sin( lp.phi, ref pj_Error );
				// t is computed from phi before this update, so the final longitude uses the
				// factor from the second-to-last phi.
				lp.phi = ComFunc.pj_inv_mlfn( m1 + xy.y -
					x2 * MyMath.Tan( lp.phi, ref pj_Error ) * ( t = MyMath.Sqrt( 1.0 - t * t, ref pj_Error ) ),
					pjConsts.es, en, ref pj_Error );
			}
			lp.lam = xy.x * t / MyMath.Cos( lp.phi, ref pj_Error );
			return lp;
		}
		#endregion

		#region for ellipsoid - e_inverse
		private LP e_inverse( XY xy, PJconsts pjConsts, ref int pj_Error )
		{
			LP lp = new LP();
			double c, Az, cosAz, A, D, F, G, H, psi, sinpsi;

			double rh = MyMath.Sqrt( xy.x * xy.x + xy.y * xy.y, ref pj_Error );
			if( rh < DataConst.EPS10 )
			{
				lp.phi = pjConsts.phi0;
				lp.lam = 0.0;
				return lp;
			}
			if( mode == DataConst.OBLIQ || mode == DataConst.EQUIT )
			{
				// Az is the azimuth from the center and c = rh/n1 is the normalized distance. A
				// and D are series corrections, and psi is an auxiliary latitude that is turned
				// into geodetic phi below.
				cosAz = MyMath.Cos( Az = MyMath.Atan2( xy.x, xy.y, ref pj_Error ), ref pj_Error );
				G = cosph0 * cosAz;
				F = pjConsts.es * G / pjConsts.one_es;
				H = -F * G;
				F *= 3.0 * ( 1.0 - H ) * sinph0;
				c = rh / n1;
				A = c * ( 1.0 - c * c *
					( H * ( 1.0 + H ) / 6.0 + F * ( 1.0 + 3.0 * H ) * c / 24.0 ) );
				D = 1.0 - A * A * ( H / 2 + F * A / 6 );
				psi = ComFunc.aasin( sinph0 * MyMath.Cos( A, ref pj_Error ) +
					G * MyMath.Sin( A, ref pj_Error ), ref pj_Error );
				lp.lam = ComFunc.aasin( MyMath.Sin( Az, ref pj_Error ) * MyMath.Sin( A, ref pj_Error ) /
					MyMath.Cos( psi, ref pj_Error ), ref pj_Error );
				if( ( sinpsi = MyMath.Abs( psi, ref pj_Error ) ) < DataConst.EPS10 )
					lp.phi = 0.0;
				else if( MyMath.Abs( sinpsi - DataConst.HALFPI, ref pj_Error ) < 0 )
					lp.phi = DataConst.HALFPI;
				else
					lp.phi = MyMath.Atan(
						( 1.0 - pjConsts.es * D * sinph0 / MyMath.Sin( psi, ref pj_Error ) ) *
						MyMath.Tan( psi, ref pj_Error ) / pjConsts.one_es, ref pj_Error );
			}
			else      /*  Polar    */
			{
				if( mode == DataConst.N_POLE )
				{
					// In polar mode the inverse meridian distance gives phi: mp - rh for the north
					// pole and mp + rh for the south pole.
					lp.phi = ComFunc.pj_inv_mlfn( mp - rh, pjConsts.es, en, ref pj_Error );
				}
				else
					lp.phi = ComFunc.pj_inv_mlfn( mp + rh, pjConsts.es, en, ref pj_Error );
				if( mode == DataConst.N_POLE )
				{
					lp.lam = MyMath.Atan2( xy.x, -xy.y, ref pj_Error );
				}
				else
				{
					lp.lam = MyMath.Atan2( xy.x, xy.y, ref pj_Error );
				}
			}
			return lp;
		}
		#endregion

		#region forward - s_forward
		private XY s_forward( LP lp, PJconsts pjConsts, ref int pj_Error )
		{
			XY xy = new XY();
			double coslam, cosphi, sinphi;

			sinphi = MyMath.Sin( lp.phi, ref pj_Error );
			cosphi = MyMath.Cos( lp.phi, ref pj_Error );
			coslam = MyMath.Cos( lp.lam, ref pj_Error );
			switch( mode )
			{
			case DataConst.EQUIT:
			case DataConst.OBLIQ:
				{
					// y first holds the cosine of the angular distance from the center, by the
					// spherical law of cosines.
					if( mode == DataConst.EQUIT )
						xy.y = cosphi * coslam;
					else
						xy.y = sinph0 * sinphi + cosph0 * cosphi * coslam;
					// A cosine of +1 is the center and maps to the origin. A cosine of -1 is the
					// antipode, whose direction is undefined, so it sets error -20.
					if( MyMath.Abs( MyMath.Abs( xy.y, ref pj_Error ) - 1.0, ref pj_Error ) < TOL )
					{
						if( xy.y < 0.0 )
						{
                            pj_Error = -20;
							return xy;
						}
						xy.x = xy.y = 0.0;
					}
					else
					{
						// With c = acos(cos z), the scale is k = c/sin c. For example, with phi0 =
						// 0, phi = 0 and lam = π/2: c = π/2, k = π/2, x = π/2 and y = 0.
						xy.y = MyMath.Acos( xy.y, ref pj_Error );
						xy.y /= MyMath.Sin( xy.y, ref pj_Error );
						xy.x = xy.y * cosphi * MyMath.Sin( lp.lam, ref pj_Error );
						if( mode == DataConst.EQUIT )
						{
							xy.y *= sinphi;
						}
						else
							xy.y *= ( cosph0 * sinphi - sinph0 * cosphi * coslam );
					}
				}
				break;
			case DataConst.N_POLE:
				{
					// Flipping phi and coslam lets the north pole reuse the south-pole distance
					// phi + π/2. The check rejects the antipodal pole, where the input phi was
					// -π/2.
					lp.phi = -lp.phi;
					coslam = -coslam;
					if( MyMath.Abs( lp.phi - DataConst.HALFPI, ref pj_Error ) < DataConst.EPS10 )
					{
                        pj_Error = -20;
						return xy;
					}
					xy.y = lp.phi + DataConst.HALFPI;
					xy.x = xy.y * MyMath.Sin( lp.lam, ref pj_Error );
					xy.y *= coslam;
				}
				break;
			case DataConst.S_POLE:
				{
					// This rejects phi = +π/2, which is the antipode of the south pole.
					if( MyMath.Abs( lp.phi - DataConst.HALFPI, ref pj_Error ) < DataConst.EPS10 )
					{
                        pj_Error = -20;
						return xy;
					}
					xy.y = lp.phi + DataConst.HALFPI;
					xy.x = xy.y * MyMath.Sin( lp.lam, ref pj_Error );
					xy.y *= coslam;
				}
				break;
			}
			return xy;
		}
		#endregion

		#region for guam case - e_guam_fwd
		private XY e_guam_fwd( LP lp, PJconsts pjConsts, ref int pj_Error )
		{
			XY xy = new XY();
			double cosphi, sinphi, t;

			cosphi = MyMath.Cos( lp.phi, ref pj_Error );
			sinphi = MyMath.Sin( lp.phi, ref pj_Error );
			// t = 1/sqrt(1 - es·sin²phi) is the prime-vertical scale. y is the meridian distance
			// from phi0 plus a term quadratic in lam.
			t = 1.0 / MyMath.Sqrt( 1.0 - pjConsts.es * sinphi * sinphi, ref pj_Error );
		   xy.x = lp.lam * cosphi * t;
			xy.y = ComFunc.pj_mlfn( lp.phi, sinphi, cosphi, en ) - m1 +
				0.5 * lp.lam * lp.lam * cosphi * sinphi * t;
			return xy;
		}
		#endregion

		#region for ellipsoid case - e_forward
		private XY e_forward( LP lp, PJconsts pjConsts, ref int pj_Error )
		{
			XY xy = new XY();
			double coslam, cosphi, sinphi, rho;

			coslam = MyMath.Cos( lp.lam, ref pj_Error );
			cosphi = MyMath.Cos( lp.phi, ref pj_Error );
			sinphi = MyMath.Sin( lp.phi, ref pj_Error );
			switch( mode )
			{
			case DataConst.N_POLE:
				coslam = -coslam;
				xy.x = ( rho =
					MyMath.Abs( mp - ComFunc.pj_mlfn( lp.phi, sinphi, cosphi, en ), ref pj_Error ) ) *
					MyMath.Sin( lp.lam, ref pj_Error );
				xy.y = rho * coslam;
				break;
			case DataConst.S_POLE:
				xy.x = ( rho =
					MyMath.Abs( mp - ComFunc.pj_mlfn( lp.phi, sinphi, cosphi, en ), ref pj_Error ) ) *
					MyMath.Sin( lp.lam, ref pj_Error );
				xy.y = rho * coslam;
				break;
			case DataConst.EQUIT:
			case DataConst.OBLIQ:
				double s, h, i, j, K, L, m, n, p, B;
				// The center point maps straight to the origin, which avoids degenerate atan2
				// inputs.
				if( MyMath.Abs( lp.lam, ref pj_Error ) < DataConst.EPS10 &&
					MyMath.Abs( lp.phi - pjConsts.phi0, ref pj_Error ) < DataConst.EPS10 )
					xy.x = xy.y = 0.0;
				else
				{
					// K is an adjusted latitude and B is the azimuth from the center. s, the
					// angular distance, is taken through sin B = L unless |L| < TOL, in which case
					// it is taken through cos B = p.
					K = MyMath.Atan2( pjConsts.one_es * sinphi +
						pjConsts.es * n1 * sinph0 * MyMath.Sqrt( 1.0 - pjConsts.es * sinphi * sinphi, ref pj_Error ),
						cosphi, ref pj_Error );
					m = MyMath.Cos( K, ref pj_Error );
					n = MyMath.Sin( K, ref pj_Error );
					B = MyMath.Atan2( MyMath.Sin( lp.lam, ref pj_Error ) * m, cosph0 * n - sinph0 * coslam * m, ref pj_Error );
					p = MyMath.Cos( B, ref pj_Error );
					L = MyMath.Sin( B, ref pj_Error );
					if( MyMath.Abs( L, ref pj_Error ) < TOL )
					{
						s = ComFunc.aasin( ( cosph0 * n - sinph0 * coslam * m ) / p, ref pj_Error );
					}
					else
						s = ComFunc.aasin( MyMath.Sin( lp.lam, ref pj_Error ) * m / L, ref pj_Error );
					h = he * p;
					i = h * h;
					// Multiplying the series in s by n1 gives the distance j, which is then split
					// by the azimuth into x = j·sinB and y = j·cosB.
					j = n1 * s * ( 1.0 + s * s *
								   ( -i * ( 1.0 - i ) / 6.0
									 + s * ( g * h * ( 1.0 - 2.0 * i * i ) / 8
											 + s * ( ( i * ( 4.0 - 7.0 * i ) - 3.0 * g * g * ( 1.0 - 7.0 * i ) ) /
													 120.0 - s * g * h / 48.0 ) ) ) );
					xy.x = j * L;
					xy.y = j * p;
				}
				break;
			}
			return xy;
		}
		#endregion

		internal override void Fact( LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		#region Inverse To LP
		/// <summary>
		/// es == 0 selects the spherical routine. Otherwise tguam, re-read on every call, chooses
		/// the guam or the general ellipsoid routine, mirroring Fwd.
		/// </summary>
		internal override LP Inv( XY xy, PJconsts pjConsts, ref int pj_Error )
		{
			if( 0.0 == pjConsts.es )
			{
                return s_inverse(xy, pjConsts, ref pj_Error);
            }
            else
            {
                if (ComFunc.GetParam(pjConsts.paras, "tguam", ref pj_Error).t)
                {
                    return e_guam_inv(xy, pjConsts, ref pj_Error);
                }
                return e_inverse(xy, pjConsts, ref pj_Error);
            }
        }
		#endregion

		internal override XY Fwd( LP lp, PJconsts pjConsts, ref int pj_Error )
		{
			if( 0.0 == pjConsts.es )
			{
				return s_forward( lp, pjConsts, ref pj_Error );
			}
			else
			{
				if( ComFunc.GetParam( pjConsts.paras, "tguam", ref pj_Error ).t )
				{
					return e_guam_fwd( lp, pjConsts, ref pj_Error );
				}
				return e_forward( lp, pjConsts, ref pj_Error );
			}
		}
	}
}
