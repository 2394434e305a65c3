//**********************************************************
// Description: It maps the spheroid to the plane using the McBride- 
//              Thomas Flat-Polar Sine (No. 1). 
//**********************************************************
using System;


namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Spherical flat-polar sine. Fwd solves for an auxiliary latitude by iteration; Inv uses a
    /// closed form.
    /// </summary>
    internal class Pj_Mbt_fps : ProjType
    {

        #region Public Methods
        /// <summary>
		/// The constructor;
		/// </summary>
        internal Pj_Mbt_fps( string id, string desc )
        {
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts( );
            _InitPJconsts( );
		}

		
		private void _InitPJconsts()
		{
			pjConsts.datum_type = DatumType.PJD_UNKNOWN;
		}

		/// <summary>
		/// Initialize McBride-Thomas Flat-Polar Sine projection class instance
		/// </summary>
        /// <param name="pjConsts">The PJconsts instance</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal override PJconsts Proj( PJconsts pjConsts, ref int pj_Error )
        {
            if( null == pjConsts ) pjConsts = new PJconsts( );
            // Zero eccentricity squared, so only the sphere is handled.
            pjConsts.es = 0.0d;
            return (pjConsts);
        }


		/// <summary>
		/// This function compute some factors, in this class, it is not need to be implemented.
		/// </summary>
        /// <param name="lp">The projection value of latitude and longitude</param>
        /// <param name="pjConsts">The PJconsts instance</param>
        /// <param name="fac">The factors instance</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
		internal override void Fact( LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error )
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Inverse projection function
		/// </summary>
        /// <param name="xy">A point of x and y</param>
        /// <param name="pjConsts">The PJconsts instance</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal override LP Inv( XY xy, PJconsts pjConsts, ref int pj_Error )
        {
            LP lp = new LP( );      //longitude and latitude
            double t;

            // t is the auxiliary angle taken from y. lp.phi briefly holds C2*t so that the next
            // line can use its cosine. Line 170 then overwrites it with the real latitude, so
            // these three steps must stay in this order.
            lp.phi = DataConst.C2_Mbt_fps * ( t = ComFunc.aasin( xy.y / DataConst.C_y_Mbt_fps, ref pj_Error ) );
            lp.lam = xy.x / ( DataConst.C_x_Mbt_fps * ( ( double ) 1.0 + 3.0 * MyMath.Cos( lp.phi, ref pj_Error ) / MyMath.Cos( t, ref pj_Error ) ) );
            // aasin clamps to plus or minus HALFPI and sets -19 only when the argument is beyond
            // ONE_TOL.
            lp.phi = ComFunc.aasin( ( DataConst.C1_Mbt_fps * MyMath.Sin( t, ref pj_Error ) + MyMath.Sin( lp.phi, ref pj_Error ) ) / DataConst.C3_Mbt_fps, ref pj_Error );
            return (lp);
        }



        /// <summary>
        /// Forward projection function
        /// </summary>
        /// <param name="lp">The longitude and latitude</param>
        /// <param name="pjConsts">The PJconsts instance</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal override XY Fwd( LP lp, PJconsts pjConsts, ref int pj_Error )
        {
            XY xy = new XY( );      //coordinate of x and y asixs
            // Target value: the loop looks for phi with C1*sin(phi/C2) + sin(phi) equal to c1.
            double c1 = DataConst.C3_Mbt_fps * MyMath.Sin( lp.phi, ref pj_Error );
            double c;

            int i;
            //Newton-Raphson iteration
            for( i = DataConst.MAX_ITER10; i > 0; --i )
            {
                double k = lp.phi / DataConst.C2_Mbt_fps;
                // Newton step: the residual against c1 is divided by a slope term. c keeps the
                // step size for the convergence test.
                lp.phi = lp.phi - ( c = ( DataConst.C1_Mbt_fps * MyMath.Sin( k, ref pj_Error ) + MyMath.Sin( lp.phi, ref pj_Error ) - c1 ) /
                    ( DataConst.C1_2_Mbt_fps * MyMath.Cos( k, ref pj_Error ) + MyMath.Cos( lp.phi, ref pj_Error ) ) );

                // Stops once a step is below EPS07. If MAX_ITER10 steps pass without that, the
                // last estimate is used and no error code is set.
                if( MyMath.Abs( c, ref pj_Error ) < DataConst.EPS07 )
                {
                    break;
                }
            }

            // c is reused as the angle phi/C2, which matches t in Inv, where phi = C2*t.
            c = lp.phi / DataConst.C2_Mbt_fps;
            xy.x = DataConst.C_x_Mbt_fps * lp.lam * ( 1.0 + 3.0 * MyMath.Cos( lp.phi, ref pj_Error ) / MyMath.Cos( c, ref pj_Error ) );
            xy.y = DataConst.C_y_Mbt_fps * MyMath.Sin( c, ref pj_Error );
            return (xy);
        }
        #endregion
    }
}
