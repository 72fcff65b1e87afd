/*
 * Shows that a function name the parser does not know goes to the host evaluator, with its
 * arguments in order: a contextual variable by name, a string literal, and a variable's suggestion
 * object.
 */
using System.Collections.Generic;
using OaBoolExpParser;
using Xunit;
using static MfOaBoolExpParser.Tests.Fixture;

namespace MfOaBoolExpParser.Tests
{
    public class HostFunctionTests
    {
        class RecordingHost : IContextualFunctionEvaluator
        {
            /// <summary>
            /// Both fields hold the most recent call.
            /// </summary>
            public string FunctionName;
            public List<LiteralSpecialOrMdsValue> Arguments;

            public bool EvaluateFunction(string functionName, List<LiteralSpecialOrMdsValue> arguments)
            {
                FunctionName = functionName;
                Arguments    = arguments;
                // True only when the second argument's literal equals the one in the test
                // expression.
                return arguments[1].StringLiteralValue == "Acme";
            }
        }

        [Fact]
        public void UnknownFunction_ReachesTheHostWithItsArguments()
        {
            var host = new RecordingHost();
            var x = Text("x");
            Assert.True(Run("IsCustomer($ctx, \"Acme\", $a)", host, out _, out _,
                new VariableAssignment("ctx", VariableType.ContextualFunctionRefVariable), Var("a", x)));

            Assert.Equal("IsCustomer", host.FunctionName);
            Assert.Equal(LiteralSpecialOrMdsValueType.ContextualVariable, host.Arguments[0].Type);
            Assert.Equal("ctx", host.Arguments[0].ContextualVariableName);
            Assert.Equal(LiteralSpecialOrMdsValueType.StringLiteral, host.Arguments[1].Type);
            // Assert.Same shows the argument is the very object assigned to a, not a copy.
            Assert.Same(x, host.Arguments[2].MetadataSuggestionValue);
        }
    }
}
