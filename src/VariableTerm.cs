/*
 * Holds one distinct variable name; its list index numbers its V token.
 */
using System;

namespace MfOaBoolExpParser
{
    class VariableTerm
    {
        public string Name { get; set; }
        public VariableTerm(String name) {
            Name = name;
        }
    }
}
