/*
 * Helpers that build variables and suggestions, then run an expression through a fresh Parser
 * exactly as a caller would: Parse first, then Evaluate with null as the first argument. Each
 * suggestion uses "p" as its property name. Confidence defaults to 1.0, and only Text lets a test
 * choose it. Satisfying and SatisfiedBy narrow the result to the satisfying list or its one
 * expected value. Rows flattens combinations to strings for exact equality checks.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.AIVaultAppFramework.Models;
using MFiles.Extensibility.IntelligenceServices;
using MFilesAPI;

namespace MfOaBoolExpParser.Tests
{
    /// <summary>
    /// Builds variables and runs an expression through Parser as a caller does.
    /// </summary>
    static class Fixture
    {
        internal static VariableAssignment Var(string name, params MetadataSuggestion[] values)
        {
            // The one-argument constructor gives the default variable type; values are added in
            // order, and that order shows up in the order of rows.
            var variable = new VariableAssignment(name);
            foreach (var value in values)
            {
                variable.AddValue(value);
            }
            return variable;
        }

        internal static TextValueMetadataSuggestion Text(string value, double confidence = 1.0)
        {
            // MetadataSuggestion keeps only the confidence, so the name "p" is never read.
            return new TextValueMetadataSuggestion("p", value, confidence);
        }

        internal static IntValueMetadataSuggestion Int(int value)
        {
            return new IntValueMetadataSuggestion("p", value, 1.0);
        }

        internal static VaultReferenceMetadataSuggestion Ref(int type, int id)
        {
            return new VaultReferenceMetadataSuggestion("p", new ObjID { Type = type, ID = id }, 1.0);
        }

        internal static bool Run(string exp, IContextualFunctionEvaluator host,
            out List<VariableValueList> satisfying, out List<VariableValueList> remaining, params VariableAssignment[] variables)
        {
            // A new Parser per run, because Parse may be called only once per instance.
            var parser = new Parser(new LoggableDashboardMessageData());
            parser.Parse(exp);
            return parser.Evaluate(null, variables.ToList(), host, out satisfying, out remaining);
        }

        internal static List<VariableValueList> Satisfying(string exp, params VariableAssignment[] variables)
        {
            // The remaining list is discarded.
            Run(exp, null, out var satisfying, out _, variables);
            return satisfying;
        }

        /// <summary>
        /// The first variable's value in the only satisfying combination.
        /// </summary>
        internal static MetadataSuggestion SatisfiedBy(string exp, params VariableAssignment[] variables)
        {
            // Assert.Single fails unless there is exactly one satisfying combination;
            // assignments[0] is the first variable passed.
            return Xunit.Assert.Single(Satisfying(exp, variables)).assignments[0].ValueOrNull;
        }

        /// <summary>
        /// Each combination as "name=value name=value", for text and int values.
        /// </summary>
        internal static string[] Rows(List<VariableValueList> combinations)
        {
            // Any value that is not an int is cast to text, so this serves only rows of text and
            // int values.
            return combinations.Select(combination => string.Join(" ", combination.assignments.Select(assignment =>
                assignment.Name + "=" + (assignment.ValueOrNull is IntValueMetadataSuggestion number
                    ? number.IntegerValue.ToString()
                    : ((TextValueMetadataSuggestion)assignment.ValueOrNull).DisplayValue)))).ToArray();
        }
    }
}
