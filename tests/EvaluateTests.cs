/*
 * Checks Evaluate's comparisons for each value type against literals, variable-to-variable
 * comparisons, a literal on the left, and != on references. It also checks that bad assignments,
 * mismatched operand types and badly formed literals throw the parser exception.
 */
using System.Collections.Generic;
using MFiles.Extensibility.IntelligenceServices;
using OaBoolExpParser;
using Xunit;
using static MfOaBoolExpParser.Tests.Fixture;

namespace MfOaBoolExpParser.Tests
{
    public class EvaluateTests
    {
        /// <summary>
        /// Each row gives the single value of $v, an expression and the expected overall result.
        /// </summary>
        public static IEnumerable<object[]> Comparisons => new[]
        {
            new object[] { Text("c"), "!($v == \"a\") && ($v == \"b\" || $v == \"c\")", true },
            // && binds tighter than ||.
            new object[] { Text("c"), "$v == \"c\" || $v == \"x\" && $v == \"y\"", true },
            new object[] { Text("c"), "$v != \"c\"", false },
            new object[] { new BooleanValueMetadataSuggestion("p", true, 1.0), "$v == \"Yes\" && $v != \"0\"", true },
            new object[] { Int(3), "$v < \"5\" && $v >= \"3\"", true },
            new object[] { Int(3), "$v > \"3\"", false },
            new object[] { new DoubleValueMetadataSuggestion("p", 0.5, 1.0), "$v > \"0.25\" && $v <= \"0.5\"", true },
            new object[] { new DateValueMetadataSuggestion("p", 2021, 3, 9, 1.0), "$v == \"2021-03-09\" && $v < \"2021-03-10\"", true },
            new object[] { new TimeValueMetadataSuggestion("p", 14, 5, 0, 1.0), "$v >= \"14:05:01\"", false },
            new object[] { Ref(101, 42), "$v == \"101#42\"", true },
        };

        [Theory]
        [MemberData(nameof(Comparisons))]
        public void Evaluate_ComparesEachValueTypeWithALiteral(MetadataSuggestion value, string exp, bool expected)
        {
            Assert.Equal(expected, Run(exp, null, out _, out _, Var("v", value)));
        }

        [Fact]
        public void Evaluate_AcceptsAVariableThatEndsTheExpression()
        {
            var low = Int(1);
            // a=1 with b=3 passes and a=5 does not, so one combination satisfies, and its a value
            // is the 1.
            Assert.Same(low, SatisfiedBy("$a < $b", Var("a", low, Int(5)), Var("b", Int(3))));
            var x = Text("x");
            // The variable is the last token here.
            Assert.Same(x, SatisfiedBy("\"x\" == $a", Var("a", Text("y"), x)));
        }

        [Fact]
        public void Evaluate_ReadsALiteralOnTheLeftAsWritten()
        {
            var seven = Int(7);
            // 5 < 3 fails and 5 < 7 holds, so 7 is kept. Swapping the sides without flipping the
            // operator would keep 3 instead.
            Assert.Same(seven, SatisfiedBy("(\"5\" < $n)", Var("n", Int(3), seven)));
        }

        [Fact]
        public void Evaluate_GivesReferenceNotEqualItsOwnMeaning()
        {
            var other = Ref(101, 43);
            // 101#43 differs from the literal and 101#42 does not, so only the former satisfies.
            Assert.Same(other, SatisfiedBy("$r != \"101#42\"", Var("r", Ref(101, 42), other)));
        }

        [Fact]
        public void Evaluate_RejectsBadAssignments()
        {
            // The same name assigned twice is rejected.
            Assert.Throws<MfObjectAnalyzerParserException>(() => Satisfying("$a == \"x\"", Var("a", Text("x")), Var("a", Text("y"))));
            // A name containing '-' is rejected by the constructor.
            Assert.Throws<MfObjectAnalyzerParserException>(() => new VariableAssignment("a-b"));
            Assert.Throws<MfObjectAnalyzerParserException>(
                () => new VariableAssignment("f", VariableType.ContextualFunctionRefVariable).AddValue(Text("x")));
            // A variable with no value, or with no assignment, compared with another variable.
            Assert.Throws<MfObjectAnalyzerParserException>(
                () => Satisfying("$a == $f", Var("a", Text("x")), new VariableAssignment("f", VariableType.ContextualFunctionRefVariable)));
            // b has no assignment at all.
            Assert.Throws<MfObjectAnalyzerParserException>(() => Satisfying("$a == $b", Var("a", Text("x"))));
        }

        /// <summary>
        /// The rows cover an int against a text variable, a non-numeric literal, an unknown boolean
        /// word, a comma decimal, a date without a day, a time without seconds, and a reference
        /// without an ID.
        /// </summary>
        public static IEnumerable<object[]> BadOperands => new[]
        {
            new object[] { Int(1), "$v == $w" },
            new object[] { Int(1), "$v == \"x\"" },
            new object[] { new BooleanValueMetadataSuggestion("p", true, 1.0), "$v == \"maybe\"" },
            new object[] { new DoubleValueMetadataSuggestion("p", 0.5, 1.0), "$v == \"0,5\"" },
            new object[] { new DateValueMetadataSuggestion("p", 2021, 3, 9, 1.0), "$v == \"2021-03\"" },
            new object[] { new TimeValueMetadataSuggestion("p", 14, 5, 0, 1.0), "$v == \"14:05\"" },
            new object[] { Ref(101, 42), "$v == \"101\"" },
        };

        [Theory]
        [MemberData(nameof(BadOperands))]
        public void Evaluate_RejectsMismatchedTypesAndBadLiterals(MetadataSuggestion value, string exp)
        {
            // w is always a text variable, so the first row compares int with text.
            Assert.Throws<MfObjectAnalyzerParserException>(() => Satisfying(exp, Var("v", value), Var("w", Text("x"))));
        }
    }
}
