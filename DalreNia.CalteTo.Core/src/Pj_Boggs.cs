namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Boggs eumorphic, sphere only, no inverse: the mean of the sinusoidal and the Mollweide.
    /// </summary>
    internal class Pj_Boggs : Pj_ForwardOnly
    {
        internal Pj_Boggs(string id, string desc)
            : base(id, desc)
        {
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double theta, th1, c;
            int i;

            theta = lp.phi;
            // The poles are points.
            if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS07)
                xy.x = 0d;
            else
            {
                // Mollweide's auxiliary angle: Newton steps on theta + sin(theta) = pi sin(phi),
                // then halved.
                c = MyMath.Sin(theta, ref pj_Error) * DataConst.PI;
                for (i = DataConst.NITER_Boggs; i > 0; --i)
                {
                    theta -= th1 = (theta + MyMath.Sin(theta, ref pj_Error) - c) / (1d + MyMath.Cos(theta, ref pj_Error));
                    if (MyMath.Abs(th1, ref pj_Error) < DataConst.EPS07) break;
                }
                theta *= 0.5;
                xy.x = DataConst.FXC * lp.lam / (1d / MyMath.Cos(lp.phi, ref pj_Error) + DataConst.FXC2 / MyMath.Cos(theta, ref pj_Error));
            }
            xy.y = DataConst.FYC * (lp.phi + DataConst.FYC2 * MyMath.Sin(theta, ref pj_Error));
            return xy;
        }
    }
}
