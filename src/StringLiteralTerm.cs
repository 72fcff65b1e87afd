/*
 * Holds one extracted literal; its list index numbers its S token.
 */
using System;

namespace MfOaBoolExpParser
{
    class StringLiteralTerm
    {
        public string Value { get; set; }
        public StringLiteralTerm(String value) {
            Value = value;
        }
    }
}
