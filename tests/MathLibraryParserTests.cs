/*
 * Exercises MathLibraryParser.Evaluate through two helpers: Value, for expressions that must
 * succeed, and Error, for expressions that must fail. The tests cover operator precedence, each
 * operator and function, the bounds of random draws, the inputs that give a math or syntax error,
 * and reading back an answer as ToString writes it in different cultures.
 */
using System.Globalization;
using Calculator.MathLibrary;
using Xunit;

namespace Calculator.MathLibrary.Tests
{
    public class MathLibraryParserTests
    {
        /// <summary>
        /// Fails the calling test on any error code, so a returned number is always a checked
        /// success.
        /// </summary>
        private static double Value(string expression)
        {
            double result = MathLibraryParser.Evaluate(expression, out MathLibraryParser.ErrorCode errorCode);
            Assert.Equal(MathLibraryParser.ErrorCode.NO_ERROR, errorCode);
            return result;
        }

        /// <summary>
        /// Drops the value, which means nothing once an error is reported.
        /// </summary>
        private static MathLibraryParser.ErrorCode Error(string expression)
        {
            MathLibraryParser.Evaluate(expression, out MathLibraryParser.ErrorCode errorCode);
            return errorCode;
        }

        [Fact]
        public void EvaluatesAnExpression()
        {
            Assert.Equal(5.5, Value("12/4+2.5"));
        }

        /// <summary>
        /// Unary minus wraps the power and postfix levels, so -3! is -(3!) and -2^2 is -(2^2). An
        /// exponent is itself parsed as unary, so 2^3! is 2^6 = 64.
        /// </summary>
        [Theory]
        [InlineData("2+3*4", 14)]
        [InlineData("(2+3)*4", 20)]
        [InlineData("10-4-3", 3)]
        [InlineData("48/4/2", 6)]
        [InlineData("2^3^2", 512)]
        [InlineData("-2^2", -4)]
        [InlineData("-3+5", 2)]
        [InlineData("2*-3", -6)]
        [InlineData("-3!", -6)]
        [InlineData("2^3!", 64)]
        [InlineData("((1+2))*(3)", 9)]
        [InlineData(" 1 + 2 ", 3)]
        public void FollowsPrecedenceAndBrackets(string expression, double expected)
        {
            Assert.Equal(expected, Value(expression));
        }

        [Theory]
        [InlineData("7%3", 1)]
        [InlineData("-7%3", -1)]
        [InlineData("2^-1", 0.5)]
        [InlineData(".5+1", 1.5)]
        [InlineData("0!", 1)]
        [InlineData("5!", 120)]
        [InlineData("(2+1)!!", 720)]
        [InlineData("ROOT(64;3)", 4)]
        [InlineData("ROOT(-8;3)", -2)]
        [InlineData("ROOT(2+2;2)", 2)]
        [InlineData("ROOT(0.25;-2)", 2)]
        public void ComputesOperatorsAndFunctions(string expression, double expected)
        {
            // Compares to 12 decimal places, since Pow and division can be off in the last binary
            // digit.
            Assert.Equal(expected, Value(expression), 12);
        }

        [Theory]
        [InlineData("RND(0;1)", 0, 1)]
        [InlineData("RND(-5;-2)", -5, -2)]
        [InlineData("RND(3;3)", 3, 3)]
        public void DrawsRandomNumbersWithinBounds(string expression, double low, double high)
        {
            for (int i = 0; i < 100; i++)
            {
                // RND(3;3) has width b-a = 0, so every draw is exactly 3.
                Assert.InRange(Value(expression), low, high);
            }
        }

        /// <summary>
        /// 171! overflows to infinity; 1/171! is then 0, but the math error flag stays set. 1E+400
        /// parses to infinity.
        /// </summary>
        [Theory]
        [InlineData("5/0")]
        [InlineData("5%0")]
        [InlineData("(-1)!")]
        [InlineData("2.5!")]
        [InlineData("171!")]
        [InlineData("0^-1")]
        [InlineData("ROOT(8;0)")]
        [InlineData("ROOT(-16;4)")]
        [InlineData("RND(2;1)")]
        [InlineData("1/171!")]
        [InlineData("1E+400")]
        public void ReportsMathErrors(string expression)
        {
            Assert.Equal(MathLibraryParser.ErrorCode.MATH_ERROR, Error(expression));
        }

        /// <summary>
        /// 5/0+ is a syntax error even though 5/0 is a math error, because a syntax error replaces
        /// any math error. 1 2 and 2(3) leave unread text after a complete expression.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("(1+2")]
        [InlineData("1+2)")]
        [InlineData("5+")]
        [InlineData("*5")]
        [InlineData("()")]
        [InlineData(".")]
        [InlineData("ROOT(;)")]
        [InlineData("ROOT(4)")]
        [InlineData("RND(1;2;3)")]
        [InlineData("ROOT 4")]
        [InlineData("SIN(1)")]
        [InlineData("2#3")]
        [InlineData("1.2.3")]
        [InlineData("1 2")]
        [InlineData("2(3)")]
        [InlineData("5!3")]
        [InlineData("1E")]
        [InlineData("5/0+")]
        public void ReportsSyntaxErrors(string expression)
        {
            Assert.Equal(MathLibraryParser.ErrorCode.SYNTAX_ERROR, Error(expression));
        }

        /// <summary>
        /// de-DE writes a decimal comma, which ParseNumber accepts. 20!/7 is large enough to be
        /// written with an exponent, and 1/30000 small enough.
        /// </summary>
        [Theory]
        [InlineData("en-US", "20!/7")]
        [InlineData("de-DE", "20!/7")]
        [InlineData("de-DE", "1/30000")]
        public void ReadsBackAShownAnswer(string culture, string expression)
        {
            // CurrentCulture is set for the running thread, so it is restored in finally even when
            // an assertion fails.
            CultureInfo previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                double answer = Value(expression);
                Assert.Equal(answer + 1, Value(answer.ToString() + "+1"));
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }
    }
}
