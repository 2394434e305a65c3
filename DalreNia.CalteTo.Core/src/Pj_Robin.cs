using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Robinson, on a sphere. Robinson defined the projection by a table of parallel lengths and
    /// distances from the equator every 5 degrees; the rows below hold, for each 5-degree band,
    /// the cubic c0 + z(c1 + z(c2 + z c3)) in z = degrees past the band's start that interpolates
    /// that table (c0 is the table value at the band's start). Row 18 is the pole.
    /// </summary>
    internal class Pj_Robin : ProjType
    {
        // Parallel length, relative to the equator.
        private static readonly float[,] X = new float[,]
        {
            { 1f, 2.2199e-17f, -7.15515e-05f, 3.1103e-06f },
            { 0.9986f, -0.000482243f, -2.4897e-05f, -1.3309e-06f },
            { 0.9954f, -0.00083103f, -4.48605e-05f, -9.86701e-07f },
            { 0.99f, -0.00135364f, -5.9661e-05f, 3.6777e-06f },
            { 0.9822f, -0.00167442f, -4.49547e-06f, -5.72411e-06f },
            { 0.973f, -0.00214868f, -9.03571e-05f, 1.8736e-08f },
            { 0.96f, -0.00305085f, -9.00761e-05f, 1.64917e-06f },
            { 0.9427f, -0.00382792f, -6.53386e-05f, -2.6154e-06f },
            { 0.9216f, -0.00467746f, -0.00010457f, 4.81243e-06f },
            { 0.8962f, -0.00536223f, -3.23831e-05f, -5.43432e-06f },
            { 0.8679f, -0.00609363f, -0.000113898f, 3.32484e-06f },
            { 0.835f, -0.00698325f, -6.40253e-05f, 9.34959e-07f },
            { 0.7986f, -0.00755338f, -5.00009e-05f, 9.35324e-07f },
            { 0.7597f, -0.00798324f, -3.5971e-05f, -2.27626e-06f },
            { 0.7186f, -0.00851367f, -7.01149e-05f, -8.6303e-06f },
            { 0.6732f, -0.00986209f, -0.000199569f, 1.91974e-05f },
            { 0.6213f, -0.010418f, 8.83923e-05f, 6.24051e-06f },
            { 0.5722f, -0.00906601f, 0.000182f, 6.24051e-06f },
            { 0.5322f, -0.00677797f, 0.000275608f, 6.24051e-06f }
        };

        // Distance from the equator, relative to the pole's.
        private static readonly float[,] Y = new float[,]
        {
            { -5.20417e-18f, 0.0124f, 1.21431e-18f, -8.45284e-11f },
            { 0.062f, 0.0124f, -1.26793e-09f, 4.22642e-10f },
            { 0.124f, 0.0124f, 5.07171e-09f, -1.60604e-09f },
            { 0.186f, 0.0123999f, -1.90189e-08f, 6.00152e-09f },
            { 0.248f, 0.0124002f, 7.10039e-08f, -2.24e-08f },
            { 0.31f, 0.0123992f, -2.64997e-07f, 8.35986e-08f },
            { 0.372f, 0.0124029f, 9.88983e-07f, -3.11994e-07f },
            { 0.434f, 0.0123893f, -3.69093e-06f, -4.35621e-07f },
            { 0.4958f, 0.0123198f, -1.02252e-05f, -3.45523e-07f },
            { 0.5571f, 0.0121916f, -1.54081e-05f, -5.82288e-07f },
            { 0.6176f, 0.0119938f, -2.41424e-05f, -5.25327e-07f },
            { 0.6769f, 0.011713f, -3.20223e-05f, -5.16405e-07f },
            { 0.7346f, 0.0113541f, -3.97684e-05f, -6.09052e-07f },
            { 0.7903f, 0.0109107f, -4.89042e-05f, -1.04739e-06f },
            { 0.8435f, 0.0103431f, -6.4615e-05f, -1.40374e-09f },
            { 0.8936f, 0.00969686f, -6.4636e-05f, -8.547e-06f },
            { 0.9394f, 0.00840947f, -0.000192841f, -4.2106e-06f },
            { 0.9761f, 0.00616527f, -0.000256f, -4.2106e-06f },
            { 1f, 0.00328947f, -0.000319159f, -4.2106e-06f }
        };

        private const double ONEEPS = 1.000001;
        private const int MAX_ITER = 100;

        internal Pj_Robin(string id, string desc)
        {
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Value of row i's cubic at z degrees past the row's latitude.
        /// </summary>
        private static double V(float[,] C, int i, double z)
        {
            return C[i, 0] + z * (C[i, 1] + z * (C[i, 2] + z * C[i, 3]));
        }

        /// <summary>
        /// Derivative of row i's cubic in z.
        /// </summary>
        private static double DV(float[,] C, int i, double z)
        {
            return C[i, 1] + z * (C[i, 2] + C[i, 2] + z * 3.0 * C[i, 3]);
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double dphi;
            int i;

            dphi = MyMath.Abs(lp.phi, ref pj_Error);
            // i is the 5-degree band; a NaN latitude gives no band and fails with -20.
            i = double.IsNaN(lp.phi) ? -1 : (int)MyMath.Floor(dphi * DataConst.C1_Robin + 1e-15);
            if (i < 0)
            {
                pj_Error = -20;
                return xy;
            }
            if (i >= DataConst.NODES)
                i = DataConst.NODES;
            dphi = DataConst.RAD_TO_DEG * (dphi - DataConst.RC1_Robin * i);
            xy.x = V(X, i, dphi) * DataConst.FXC_Robin * lp.lam;
            xy.y = V(Y, i, dphi) * DataConst.FYC_Robin;
            if (lp.phi < 0.0)
                xy.y = -xy.y;
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            int i, iters;
            double t, t1;

            lp.lam = xy.x / DataConst.FXC_Robin;
            lp.phi = MyMath.Abs(xy.y / DataConst.FYC_Robin, ref pj_Error);
            if (lp.phi >= 1.0)
            {
                // At the pole, or past it by rounding only; further out is outside the map.
                if (lp.phi > ONEEPS)
                {
                    pj_Error = -20;
                    return lp;
                }
                lp.phi = xy.y < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
                lp.lam /= X[DataConst.NODES, 0];
            }
            else
            {
                // Find the band whose Y range holds the point.
                i = double.IsNaN(lp.phi) ? -1 : (int)MyMath.Floor(lp.phi * DataConst.NODES);
                if (i < 0 || i >= DataConst.NODES)
                {
                    pj_Error = -20;
                    return lp;
                }
                for (;;)
                {
                    if (Y[i, 0] > lp.phi) --i;
                    else if (Y[i + 1, 0] <= lp.phi) ++i;
                    else break;
                }
                // Linear first guess inside the band, then Newton-Raphson on the band's cubic
                // minus the target.
                t = 5.0 * (lp.phi - Y[i, 0]) / (Y[i + 1, 0] - Y[i, 0]);
                for (iters = MAX_ITER; iters > 0; --iters)
                {
                    t -= t1 = (V(Y, i, t) - lp.phi) / DV(Y, i, t);
                    if (MyMath.Abs(t1, ref pj_Error) < DataConst.EPS)
                        break;
                }
                if (0 == iters)
                {
                    pj_Error = -20;
                    return lp;
                }
                lp.phi = (5 * i + t) * DataConst.DEG_TO_RAD;
                if (xy.y < 0.0)
                    lp.phi = -lp.phi;
                lp.lam /= V(X, i, t);
                // A longitude beyond 180 degrees means x lies outside the map's outline.
                if (MyMath.Abs(lp.lam, ref pj_Error) > DataConst.PI)
                {
                    pj_Error = -20;
                    return lp;
                }
            }
            return lp;
        }
    }
}
