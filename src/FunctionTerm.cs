/*
 * Holds one function call found in the expression: its name and its raw argument tokens, in order.
 */
using System;
using System.Collections.Generic;

namespace MfOaBoolExpParser
{
    class FunctionTerm
    {
        public string Name { get; set; }
        public List<String> termReferences = new List<string>();

        public FunctionTerm(String name) { 
            Name = name;
        }
    }
}
