/*
 * Data types for variable values. A VariableAssignment declares a variable and its candidate
 * suggestions, and a VariableValueAssignment pins one variable to one suggestion or to null. A
 * VariableValueList is one combination row of such pins, which the evaluator looks up by name.
 */
using System;
using System.Collections.Generic;
using MFiles.Extensibility.IntelligenceServices;
using OaBoolExpParser;
using System.Text.RegularExpressions;

namespace MfOaBoolExpParser
{
    public class VariableAssignment {
        public string Name { get; set; }
        public VariableType VariableType { get; set; }
        public List<MetadataSuggestion> Values { get; set; } = new List<MetadataSuggestion>();
        public VariableAssignment(string name, VariableType varType = VariableType.RegularValueRefVariable)
        {
            // Names must consist of word characters only; an empty name fails the match as well.
            if (!Regex.Match(name, @"^(\w|_)+$", RegexOptions.IgnoreCase).Success)
            {
                throw new MfObjectAnalyzerParserException("Invalid variable assignment (bad chars in name).");
            }
            Name         = name;
            VariableType = varType;
        }

        public void AddValue(MetadataSuggestion value) {
            // Contextual-function variables take no values; combination rows record them with a
            // null value.
            if (VariableType != VariableType.RegularValueRefVariable) {
                throw new MfObjectAnalyzerParserException("Contextual function variables cannot have values.");
            }
            Values.Add(value);
        }

    }

    public class VariableValueAssignment {
        public string Name { get; set; }
        public MetadataSuggestion? ValueOrNull { get; set; }
        public VariableValueAssignment(string name, MetadataSuggestion? valueOrNull) {
            Name         = name;
            ValueOrNull = valueOrNull;
        }
    }

    public class VariableValueList {
        public List<VariableValueAssignment> assignments = new List<VariableValueAssignment>();

        /// <summary>
        /// Returns the first assignment whose name matches exactly (case-sensitive); a name missing
        /// from the row throws as an undefined variable.
        /// </summary>
        public VariableValueAssignment FindAssingmentByName(String name) {
            foreach (VariableValueAssignment assignment in this.assignments) {
                if (assignment.Name.Equals(name)) {
                    return assignment;
                }
            }
            throw new MfObjectAnalyzerParserException("Parse Error: Undefined variable reference for $" + name + ".");
        }
    }

}
