/*
 * Checks that Parse returns the compiled form, in which literals become S<n>, variables V<n> and
 * function calls F<n>, with spaces dropped. The trace is recorded only when the second constructor
 * argument is true. Malformed input throws, and a Parser accepts a single Parse.
 */
using MFiles.AIVaultAppFramework.Models;
using Xunit;

namespace MfOaBoolExpParser.Tests
{
    public class ParseTests
    {
        [Fact]
        public void Parse_CompilesLiteralsVariablesAndCallsAndRecordsTheTraceOnlyWhenAsked()
        {
            var quiet = new LoggableDashboardMessageData();
            // Each kind is numbered from zero.
            Assert.Equal("V0==S0&&F0", new Parser(quiet).Parse("$a == \"x\" && HasSomeValue($b)"));
            Assert.DoesNotContain(quiet.Messages, message => message.StartsWith("expWith"));

            // A repeated name keeps its index, and spaces inside a literal stay.
            var traced = new LoggableDashboardMessageData();
            // $a is V0 both times, while the two literals become S0 and S1.
            Assert.Equal("(V0==S0||V0==S1)&&F0", new Parser(traced, true).Parse("($a == \"x\" || $a == \"y z\") && HasSomeValue($b)"));
            // Literals are replaced first, and each one is then logged on its own in brackets.
            Assert.Contains("expWithStringsParsed: ($a == S0 || $a == S1) && HasSomeValue($b)", traced.Messages);
            Assert.Contains("[y z]", traced.Messages);
            Assert.Contains("expWithFunctionsParsed: (V0==S0||V0==S1)&&F0", traced.Messages);
        }

        [Theory]
        [InlineData("$a = \"x\"")]
        [InlineData("$a == \"x")]
        [InlineData("$a == \"x\\q\"")]
        [InlineData("$a == 1.5")]
        [InlineData("($a == \"x\"")]
        public void Parse_RejectsMalformedInput(string exp)
        {
            Assert.Throws<MfObjectAnalyzerParserException>(() => new Parser(new LoggableDashboardMessageData()).Parse(exp));
        }

        [Fact]
        public void Parse_MayBeCalledOnlyOnce()
        {
            var parser = new Parser(new LoggableDashboardMessageData());
            parser.Parse("$a == \"x\"");
            // A second call throws, even with the same expression.
            Assert.Throws<MfObjectAnalyzerParserException>(() => parser.Parse("$a == \"x\""));
        }
    }
}
