/*
 * Checks the built-in functions HasSomeValue, Matches and HasConfidenceGE through the Fixture
 * helpers: which candidate values each one keeps, and which argument lists make evaluation throw.
 */
using OaBoolExpParser;
using Xunit;
using static MfOaBoolExpParser.Tests.Fixture;

namespace MfOaBoolExpParser.Tests
{
    public class BuiltInFunctionTests
    {
        [Fact]
        public void HasSomeValue_TellsWhetherTheVariableHasAValue()
        {
            // A contextual variable carries no value, so HasSomeValue is false for it.
            Assert.True(Run("HasSomeValue($a)", null, out _, out _, Var("a", Text("x"))));
            Assert.False(Run("HasSomeValue($f)", null, out _, out _, new VariableAssignment("f", VariableType.ContextualFunctionRefVariable)));
        }

        [Theory]
        [InlineData("Matches($t, \"^In.*e$\")")]
        [InlineData("Matches($t, \"^In.*e$\", \"100\")")]
        public void Matches_KeepsTheValuesThatMatchThePattern(string exp)
        {
            var invoice = Text("Invoice");
            // Of Receipt and Invoice, only Invoice fits ^In.*e$, so it is the single satisfying
            // value.
            Assert.Same(invoice, SatisfiedBy(exp, Var("t", Text("Receipt"), invoice)));
        }

        [Fact]
        public void HasConfidenceGE_ComparesWithALiteralOrAnotherVariablesConfidence()
        {
            var sure = Text("x", 0.6);
            // 0.4 falls below 0.5 and 0.6 does not, so only the 0.6 value remains.
            Assert.Same(sure, SatisfiedBy("HasConfidenceGE($a, \"0.5\")", Var("a", Text("y", 0.4), sure)));
            // The threshold here is b's confidence, 0.5, and the result matches the literal case.
            Assert.Same(sure, SatisfiedBy("HasConfidenceGE($a, $b)", Var("a", Text("y", 0.4), sure), Var("b", Text("z", 0.5))));
        }

        [Theory]
        [InlineData("HasSomeValue($t, $t)")]
        [InlineData("Matches($t)")]
        [InlineData("Matches($n, \"1\")")]
        [InlineData("Matches($t, \"x\", \"soon\")")]
        [InlineData("HasConfidenceGE($t)")]
        [InlineData("HasConfidenceGE($t, \"1.5\")")]
        [InlineData("HasConfidenceGE($t, $f)")]
        public void BuiltIns_RejectBadArguments(string exp)
        {
            // All three variables are supplied, so each failure comes from the arguments and not
            // from a missing name.
            Assert.Throws<MfObjectAnalyzerParserException>(() => Satisfying(exp,
                Var("t", Text("x")), Var("n", Int(1)), new VariableAssignment("f", VariableType.ContextualFunctionRefVariable)));
        }
    }
}
