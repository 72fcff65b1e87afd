/*
 * Shows that EscapeSpecialChars puts a backslash before each backslash and quote, that Unescape
 * reverses it, and that an escaped text works inside an expression literal.
 */
using Xunit;
using static MfOaBoolExpParser.Tests.Fixture;

namespace MfOaBoolExpParser.Tests
{
    public class OaParserHelperTests
    {
        /// <summary>
        /// The verbatim string is C:\dir "hi".
        /// </summary>
        const string Quoted = @"C:\dir ""hi""";

        [Fact]
        public void EscapeSpecialChars_RoundTripsAndServesAsAMatchesPattern()
        {
            var escaped = OaParserHelper.EscapeSpecialChars(Quoted);
            Assert.Equal(@"C:\\dir \""hi\""", escaped);
            Assert.Equal(Quoted, OaParserHelper.UnescapeSpecialChars(escaped));

            var value = Text("say \"hi\"");
            // The escaped pattern matches only the value that contains the quotes, not plain hi.
            Assert.Same(value, SatisfiedBy("Matches($t, \"" + OaParserHelper.EscapeSpecialChars("\"hi\"") + "\")", Var("t", Text("hi"), value)));
        }

        [Fact]
        public void EscapedValue_InALiteralEqualsThatValue()
        {
            var value = Text(Quoted);
            // The escaped literal equals the original text, not the version without the backslash
            // and quotes.
            Assert.Same(value, SatisfiedBy("$a == \"" + OaParserHelper.EscapeSpecialChars(Quoted) + "\"", Var("a", Text("C:\\dir hi"), value)));
        }
    }
}
