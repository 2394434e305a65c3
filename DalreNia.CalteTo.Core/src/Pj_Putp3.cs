//**********************************************************
// Description: It maps the spheroid to the plane using the Putnins P3. 
//**********************************************************
using System;


namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Putnins P3 on a sphere only. A is set by Proj and read by Fwd and Inv, so Proj must run
    /// before either of them.
    /// </summary>
    internal class Pj_Putp3 : ProjType
    {
         #region Private Properties
        internal double A;
        #endregion

        #region Public Methods
        /// <summary>
        /// Putnin's P3 class constructor
        /// </summary>
        internal Pj_Putp3( string id, string desc )
        {
            // Placeholder until Proj runs; Fwd and Inv use whatever A holds, so results before
            // Proj are not projection values.
            A = double.MinValue;
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts( );
        }


        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }


        /// <summary>
        /// Initialize Putnin's P3 projection class instance
        /// </summary>
        /// <param name="pjConsts">The PJconsts instance</param>
        /// <param name="pj_Error">A error code: 0 represents has no error.</param>
        internal override PJconsts Proj( PJconsts pjConsts, ref int pj_Error )
        {
            if( null == pjConsts ) pjConsts = new PJconsts( );
            // Zero eccentricity squared makes the projection spherical; this class never reads es
            // itself.
            pjConsts.es = 0;
            A = 4 * DataConst.RPISQ;      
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
            LP lp = new LP( );                      //Longitude and latitude

            lp.phi = xy.y / DataConst.C;
            // Undoes Fwd in reverse order: phi comes from y alone, then it removes the
            // latitude-dependent scale from x. Where 1 - A*phi*phi is zero, lam becomes infinite
            // or NaN.
            lp.lam = xy.x / ( DataConst.C * ( 1.0 - A * lp.phi * lp.phi ) );
            return lp;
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

            // The longitude scale depends only on phi, so each parallel is a straight line at y =
            // C*phi and meridians curve toward the poles.
            xy.x = DataConst.C * lp.lam * ( 1.0 - A * lp.phi * lp.phi );
            xy.y = DataConst.C * lp.phi;
            return (xy);
        }
        #endregion
    }
}
