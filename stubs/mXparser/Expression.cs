// Stands in for mXparser's Expression: checks and calculates an arithmetic expression, handed on to
// NCalc ('^' is power, as in mXparser; a wrong expression calculates to NaN).
using System;
using System.Globalization;
using NCalc;

namespace org.mariuszgromada.math.mxparser
{
    public class Expression
    {
        readonly string expressionString;

        public Expression(string expressionString)
        {
            this.expressionString = expressionString;
        }

        public bool checkSyntax() => !double.IsNaN(calculate());

        public double calculate()
        {
            try
            {
                var e = new NCalc.Expression(expressionString.Replace("^", "**"), ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
                return Convert.ToDouble(e.Evaluate(), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }
    }
}
