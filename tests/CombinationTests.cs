/*
 * Shows how Evaluate splits the product of the candidate values of the variables an expression
 * uses, then crosses each list with the values of variables it does not use.
 */
using System.Collections.Generic;
using MFiles.AIVaultAppFramework.Models;
using Xunit;
using static MfOaBoolExpParser.Tests.Fixture;

namespace MfOaBoolExpParser.Tests
{
    public class CombinationTests
    {
        [Fact]
        public void Evaluate_SplitsTheProductOfUsedValuesAndAddsUnusedVariablesAfterwards()
        {
            // a and b give 2×2 = 4 rows, and only a=x with b=2 satisfies.
            Assert.True(Run("$a == \"x\" && $b > \"1\"", null, out var satisfying, out var remaining,
                Var("a", Text("x"), Text("y")), Var("b", Int(1), Int(2)), Var("c", Text("p"), Text("q"))));
            // a and b give four rows, one of them satisfying; the unused c then doubles each list.
            Assert.Equal(new[] { "a=x b=2 c=p", "a=x b=2 c=q" }, Rows(satisfying));
            // Rows with c=p come first, then rows with c=q, so the unused variable's values form
            // the outer loop.
            Assert.Equal(new[] { "a=x b=1 c=p", "a=y b=1 c=p", "a=y b=2 c=p", "a=x b=1 c=q", "a=y b=1 c=q", "a=y b=2 c=q" },
                Rows(remaining));
        }

        [Fact]
        public void Evaluate_AddsNoUnusedVariableRowsToAnEmptyList()
        {
            Run("$a == \"x\"", null, out var satisfying, out var remaining, Var("a", Text("x")), Var("b", Text("y"), Text("z")));
            Assert.Equal(new[] { "a=x b=y", "a=x b=z" }, Rows(satisfying));
            // An empty remaining list stays empty; b's two values only double the satisfying list.
            Assert.Empty(remaining);
        }

        [Fact]
        public void Evaluate_GivesNoSatisfyingCombinationsWhenNotAsked()
        {
            var parser = new Parser(new LoggableDashboardMessageData());
            parser.Parse("$a == \"x\"");
            // The final false asks for no satisfying list. The unused c is then absent from
            // remaining, which holds just the single failing row.
            Assert.True(parser.Evaluate(null, new List<VariableAssignment> { Var("a", Text("x"), Text("y")), Var("c", Text("p"), Text("q")) },
                null, out var satisfying, out var remaining, false));
            Assert.Null(satisfying);
            Assert.Equal(new[] { "a=y" }, Rows(remaining));
        }
    }
}
