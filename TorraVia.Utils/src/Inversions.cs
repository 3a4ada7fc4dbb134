using System;

namespace TorraVia.Utils
{
    public class Inversions
    {
        public delegate double SingleArgumentFunction(double x);

        /// <summary>
        /// Overload with y = 0 finds a plain root of func.
        /// </summary>
        public static double zbrent(SingleArgumentFunction func, double x1, double fx1,
            double x2, double fx2, double tol)
        {
            return zbrent(func, 0, x1, fx1,
            x2, fx2, tol);
        }

        public static double zbrent(SingleArgumentFunction func,
            double y, double x1, double fx1,
            double x2, double fx2, double tol)
        {
            return zbrent(func, y, x1, fx1,
            x2, fx2, tol, true);
        }

        /// <summary>
        /// Finds the root of a function func known to lie between x1 and x2.
        /// The root, returned as zbrent, will be refined until its accuracy y
        /// is known within +- tol. func is a delegate defining a known function f(x).
        /// 
        /// Using Brent's method, returns the root of a function func known to lie between
        /// x1 and x2. The root, returned as zbrent, will be refined until its accuracy is tol.
        ///  There must be the condition f(x1)<=0 and f(x2)>=0 to find the roots!
        ///  
        /// When isConvergeOnArgument passed as "true", the result would make the inversion to be
        /// performed with an accuracy based on the difference between xn and xn+1 rather than
        /// residual f(x)-y. In some cases the convergence would be faster but the gradient steepness
        /// assumption should be checked by the caller beforehand.
        /// </summary>
        /// <param name="func"></param>
        /// <param name="y"></param>
        /// <param name="x1"></param>
        /// <param name="fx1"></param>
        /// <param name="x2"></param>
        /// <param name="fx2"></param>
        /// <param name="tol"></param>
        /// <param name="isConvergeOnArgument"></param>
        /// <returns></returns>
        public static double zbrent(SingleArgumentFunction func, double y,
            double x1, double fx1,
            double x2, double fx2, double tol, bool isConvergeOnArgument)
        {
            int ITMAX = 100;              //maximum allowed number of iterations
            // Very small relative term, so tol1 is effectively 0.5*tol alone.
            double EPS = 1e-323;
            double a = x1, b = x2, c = x2, d = b - a, e = b - a, min1, min2;
            double fa = fx1 - y, fb = fx2 - y, fc, p, q, r, s, tol1, xm;
            // func(x)-y must change sign (or be zero) between x1 and x2; fx1 and fx2 are passed in
            // so the caller's values are reused without calling func.
            if ((fa > 0.0 && fb > 0.0) || (fa < 0.0 && fb < 0.0))
            {
                throw new ArgumentException("ArgumentException in zbrent - root not bracketed");
            }
            fc = fb;
            for (int iter = 0; iter < ITMAX; iter++)
            {
                // Keep b and c on opposite sides of the root so the bracket stays valid.
                if ((fb > 0.0 && fc > 0.0) || (fb < 0.0 && fc < 0.0))
                {
                    c = a; fc = fa; d = e = b - a;
                }
                // Swap so b is always the best estimate with the smallest residual.
                if (Math.Abs(fc) < Math.Abs(fb))
                {
                    a = b;
                    b = c;
                    c = a;
                    fa = fb;
                    fb = fc;
                    fc = fa;
                }
                tol1 = 0.5 * tol + EPS * Math.Abs(b);
                xm = 0.5 * (c - b);
                if (isConvergeOnArgument)
                {
                    if (Math.Abs(xm) <= tol1 || fb == 0.0)
                    {
                        return b;
                    }
                }
                else
                {
                    // In residual mode tol bounds |f(b)-y|, not the x interval.
                    if (Math.Abs(fb) < tol1)
                    {
                        return b;
                    }
                }

                if (Math.Abs(e) >= tol1 && Math.Abs(fa) > Math.Abs(fb))
                {  //attempt inverse quadratic
                    s = fb / fa;
                    if (a == c)
                    {
                        p = 2.0 * xm * s;
                        q = 1.0 - s;
                    }
                    else
                    {                            // inverse quad interpolation
                        q = fa / fc;
                        r = fb / fc;
                        p = s * (2.0 * xm * q * (q - r) - (b - a) * (r - 1.0));
                        q = (q - 1.0) * (r - 1.0) * (s - 1.0);
                    }
                    if (p > 0.0)
                    {
                        q = -q;               //check whether in bounds
                    }
                    p = Math.Abs(p);
                    min1 = 3.0 * xm * q - Math.Abs(tol1 * q);
                    min2 = Math.Abs(e * q);
                    // Accept interpolation only when it stays inside the bracket and shrinks
                    // faster than half the step before last; otherwise bisect.
                    if (2.0 * p < (min1 < min2 ? min1 : min2))
                    {
                        e = d;
                        d = p / q;               // accept interpolation
                    }
                    else
                    {
                        e = xm;
                        d = e;           // interpolation failed, use bisection
                    }
                }
                else
                {                       //bounds decreasing too slowly, use bisection
                    e = xm;
                    d = e;
                }
                a = b;
                fa = fb;  //move last best guess to a
                b += Math.Abs(d) > tol1 || !isConvergeOnArgument ? d : (xm >= 0.0 ? tol1 : -tol1);
                // A step too small to change b in double precision means no further progress is
                // possible.
                if (b == a && d != 0)
                {
                    return b;
                }
                fb = func(b) - y;       //evaluate new trial root
            }
            // Thrown after 100 iterations without meeting the tolerance.
            throw new ArithmeticException("Error in zbrent - failed to converge");
        }
    }
}
