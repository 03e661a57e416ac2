// Part of the stand-in Office: the arithmetic of Word's "=" fields and Excel's formulas:
// numbers, + - * / and parentheses, INT, MOD and SUM, and references that the caller reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OfficeStandIn
{
    internal class Arithmetic
    {
        private readonly string s;
        private readonly Func<string, IList<double>> reference;
        private int i;

        private Arithmetic(string s, Func<string, IList<double>> reference)
        {
            this.s = s.Replace(" ", string.Empty);
            this.reference = reference;
        }

        // reference gives the numbers a name such as A1 or A1:B2 stands for.
        internal static double Evaluate(string expression, Func<string, IList<double>> reference)
        {
            return new Arithmetic(expression, reference).Expression();
        }

        /// <summary>
        /// Only + - * / are parsed here; Excel's ^, &amp; and comparison operators are not.
        /// </summary>
        private double Expression()
        {
            double v = Term();
            while (i < s.Length && (s[i] == '+' || s[i] == '-'))
                v = s[i++] == '+' ? v + Term() : v - Term();
            return v;
        }

        private double Term()
        {
            double v = Factor();
            while (i < s.Length && (s[i] == '*' || s[i] == '/'))
                v = s[i++] == '*' ? v * Factor() : v / Factor();
            return v;
        }

        private double Factor()
        {
            if (s[i] == '-') { i++; return -Factor(); }
            if (s[i] == '(') { i++; double v = Expression(); i++; return v; }
            int start = i;
            if (!char.IsLetter(s[i]))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                return double.Parse(s.Substring(start, i - start), CultureInfo.InvariantCulture);
            }
            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == ':' || s[i] == '$')) i++;
            string name = s.Substring(start, i - start).ToUpperInvariant();
            if (i >= s.Length || s[i] != '(') return reference(name).FirstOrDefault();
            i++;
            List<double> args = new List<double>();
            do
            {
                int argStart = i;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == ':' || s[i] == '$')) i++;
                if (i < s.Length && (s[i] == ',' || s[i] == ')') && i > argStart && char.IsLetter(s[argStart]))
                    args.AddRange(reference(s.Substring(argStart, i - argStart).ToUpperInvariant()));
                else { i = argStart; args.Add(Expression()); }
            } while (s[i++] == ',');
            if (name == "INT") return Math.Floor(args[0]);
            if (name == "MOD") return args[0] - args[1] * Math.Floor(args[0] / args[1]);
            if (name == "SUM") return args.Sum();
            // An unknown function throws here; Excel shows #NAME? instead.
            throw new FormatException("Unknown function " + name);
        }
    }
}
