using System;
using System.Globalization;

namespace Calculator.MathLibrary
{
    /// <summary>
    /// Evaluates the expressions that the calculator's display holds.
    /// </summary>
    public class MathLibraryParser
    {
        /// <summary>
        /// The outcome of an evaluation.
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>The expression was evaluated.</summary>
            NO_ERROR,
            /// <summary>The expression is well formed but has no finite value, such as a division by zero.</summary>
            MATH_ERROR,
            /// <summary>The text is not a well-formed expression.</summary>
            SYNTAX_ERROR
        }

        private readonly string text;
        private int position;
        private bool mathError;

        private MathLibraryParser(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Computes the value of an expression.
        /// </summary>
        /// <param name="expression">The expression, as the display shows it.</param>
        /// <param name="errorCode">NO_ERROR, or the kind of error; with an error the returned value means nothing.</param>
        /// <returns>The value of the expression.</returns>
        public static double Evaluate(string expression, out ErrorCode errorCode)
        {
            var parser = new MathLibraryParser(expression);
            try
            {
                double result = parser.ParseSum();
                parser.SkipSpaces();
                if (parser.position < parser.text.Length)
                {
                    throw new FormatException();
                }
                // A math error is reported only once the whole text has been read, so a syntax
                // error after it still counts as one.
                errorCode = parser.mathError ? ErrorCode.MATH_ERROR : ErrorCode.NO_ERROR;
                return result;
            }
            catch (FormatException)
            {
                errorCode = ErrorCode.SYNTAX_ERROR;
                return double.NaN;
            }
        }

        // sum := product (('+' | '-') product)*
        private double ParseSum()
        {
            double value = ParseProduct();
            while (true)
            {
                if (Accept('+'))
                {
                    value = Finite(value + ParseProduct());
                }
                else if (Accept('-'))
                {
                    value = Finite(value - ParseProduct());
                }
                else
                {
                    return value;
                }
            }
        }

        // product := unary (('*' | '/' | '%') unary)*; a division or remainder by zero gives an
        // infinity or NaN, which Finite reports.
        private double ParseProduct()
        {
            double value = ParseUnary();
            while (true)
            {
                if (Accept('*'))
                {
                    value = Finite(value * ParseUnary());
                }
                else if (Accept('/'))
                {
                    value = Finite(value / ParseUnary());
                }
                else if (Accept('%'))
                {
                    value = Finite(value % ParseUnary());
                }
                else
                {
                    return value;
                }
            }
        }

        // unary := '-' unary | power
        private double ParseUnary()
        {
            return Accept('-') ? -ParseUnary() : ParsePower();
        }

        // power := postfix ('^' unary)?, so that 2^3^2 is 2^(3^2) and 2^-1 is allowed.
        private double ParsePower()
        {
            double value = ParsePostfix();
            return Accept('^') ? Finite(Math.Pow(value, ParseUnary())) : value;
        }

        // postfix := primary '!'*
        private double ParsePostfix()
        {
            double value = ParsePrimary();
            while (Accept('!'))
            {
                value = Factorial(value);
            }
            return value;
        }

        // primary := '(' sum ')' | ROOT arguments | RND arguments | number
        private double ParsePrimary()
        {
            if (Accept('('))
            {
                double value = ParseSum();
                Expect(')');
                return value;
            }
            if (AcceptWord("ROOT"))
            {
                (double x, double n) = ParseArguments();
                return Root(x, n);
            }
            if (AcceptWord("RND"))
            {
                (double a, double b) = ParseArguments();
                if (a > b)
                {
                    mathError = true;
                }
                return Finite(a + Random.Shared.NextDouble() * (b - a));
            }
            return ParseNumber();
        }

        // arguments := '(' sum ';' sum ')'
        private (double, double) ParseArguments()
        {
            Expect('(');
            double first = ParseSum();
            Expect(';');
            double second = ParseSum();
            Expect(')');
            return (first, second);
        }

        // A number has digits with one decimal point, '.' or ',', and may end in the exponent
        // that double.ToString() writes, such as E+18 or E-05. Spaces before it were skipped by
        // AcceptWord in ParsePrimary.
        private double ParseNumber()
        {
            int start = position;
            int digits = SkipDigits();
            if (position < text.Length && (text[position] == '.' || text[position] == ','))
            {
                position++;
                digits += SkipDigits();
            }
            if (digits == 0)
            {
                throw new FormatException();
            }
            if (position < text.Length && text[position] == 'E')
            {
                position++;
                if (position < text.Length && (text[position] == '+' || text[position] == '-'))
                {
                    position++;
                }
                if (SkipDigits() == 0)
                {
                    throw new FormatException();
                }
            }
            string number = text.Substring(start, position - start).Replace(',', '.');
            return Finite(double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        private double Factorial(double n)
        {
            if (n < 0 || n != Math.Floor(n))
            {
                mathError = true;
                return double.NaN;
            }
            double result = 1;
            for (double i = 2; i <= n && double.IsFinite(result); i++)
            {
                result *= i;
            }
            return Finite(result);
        }

        private double Root(double x, double n)
        {
            if (n == 0)
            {
                mathError = true;
                return double.NaN;
            }
            // An odd degree takes the root of a negative number from its magnitude; an even or
            // fractional degree of a negative number gives NaN, which Finite reports.
            double root = x < 0 && Math.Abs(n % 2) == 1 ? -Math.Pow(-x, 1 / n) : Math.Pow(x, 1 / n);
            // Pow can miss a whole root in the last digit (the cube root of 64 as 3.9999999999999996).
            double whole = Math.Round(root);
            return Finite(Math.Pow(whole, n) == x ? whole : root);
        }

        // Marks a math error when a result is an infinity or NaN.
        private double Finite(double value)
        {
            if (!double.IsFinite(value))
            {
                mathError = true;
            }
            return value;
        }

        private int SkipDigits()
        {
            int start = position;
            while (position < text.Length && char.IsAsciiDigit(text[position]))
            {
                position++;
            }
            return position - start;
        }

        private void SkipSpaces()
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
        }

        private bool Accept(char c)
        {
            SkipSpaces();
            if (position < text.Length && text[position] == c)
            {
                position++;
                return true;
            }
            return false;
        }

        private bool AcceptWord(string word)
        {
            SkipSpaces();
            if (text.AsSpan(position).StartsWith(word))
            {
                position += word.Length;
                return true;
            }
            return false;
        }

        private void Expect(char c)
        {
            if (!Accept(c))
            {
                throw new FormatException();
            }
        }
    }
}
