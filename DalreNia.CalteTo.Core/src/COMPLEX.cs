namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Complex number (r + i*i) for the complex polynomial projections (New Zealand Map Grid and
    /// the modified stereographics), with the two polynomial evaluators they share.
    /// </summary>
    internal struct COMPLEX
    {
        internal double r;
        internal double i;

        internal COMPLEX(double r, double i)
        {
            this.r = r;
            this.i = i;
        }

        /// <summary>
        /// Evaluates z * (C[0] + C[1] z + ... + C[n] z^n) by Horner's rule. C must have n + 1
        /// entries.
        /// </summary>
        internal static COMPLEX pj_zpoly1(COMPLEX z, COMPLEX[] C, int n)
        {
            COMPLEX a;
            double t;
            a = C[n];
            while (n-- > 0)
            {
                a.r = C[n].r + z.r * (t = a.r) - z.i * a.i;
                a.i = C[n].i + z.r * a.i + z.i * t;
            }
            a.r = z.r * (t = a.r) - z.i * a.i;
            a.i = z.r * a.i + z.i * t;
            return a;
        }

        /// <summary>
        /// Same polynomial as pj_zpoly1, also returning its derivative with respect to z in der;
        /// the inverses use it for Newton steps.
        /// </summary>
        internal static COMPLEX pj_zpolyd1(COMPLEX z, COMPLEX[] C, int n, out COMPLEX der)
        {
            COMPLEX a, b;
            double t;
            bool first = true;
            a = C[n];
            b = a;
            while (n-- > 0)
            {
                if (first)
                {
                    first = false;
                    b = a;
                }
                else
                {
                    b.r = a.r + z.r * (t = b.r) - z.i * b.i;
                    b.i = a.i + z.r * b.i + z.i * t;
                }
                a.r = C[n].r + z.r * (t = a.r) - z.i * a.i;
                a.i = C[n].i + z.r * a.i + z.i * t;
            }
            b.r = a.r + z.r * (t = b.r) - z.i * b.i;
            b.i = a.i + z.r * b.i + z.i * t;
            a.r = z.r * (t = a.r) - z.i * a.i;
            a.i = z.r * a.i + z.i * t;
            der = b;
            return a;
        }
    }
}
