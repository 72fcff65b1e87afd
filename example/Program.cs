/*
 * Builds three variables with two candidate values each, plus one value-less contextual variable
 * whose function calls the host answers. It then compiles one expression that mixes a built-in
 * Matches call, comparisons and a host function, and evaluates it over every combination of
 * values. Parse has to run before Evaluate on the same Parser. Evaluate fills two lists that split
 * the combinations into those that make the expression true and the rest. Main prints the compiled
 * form, the overall result and both lists.
 */
using System;
using System.Collections.Generic;
using MFiles.AIVaultAppFramework.Models;
using MFiles.Extensibility.IntelligenceServices;
using MfOaBoolExpParser;
using OaBoolExpParser;

namespace Example
{
    /// <summary>
    /// The host's own function: IsCustomer($customer, "name") is true when the customer that the
    /// host knows from its context has that name.
    /// </summary>
    class CustomerContext : IContextualFunctionEvaluator
    {
        /// <summary>
        /// EvaluateFunction compares against this; the default equals the literal that Main's
        /// expression passes, so the host call is true in every combination.
        /// </summary>
        public string Customer { get; set; } = "Acme";

        public Boolean EvaluateFunction(String functionName, List<LiteralSpecialOrMdsValue> arguments)
        {
            // Only IsCustomer whose first argument is the contextual variable named customer is
            // answered; any other call ends in the parser's own exception type.
            if (functionName == "IsCustomer" && arguments[0].ContextualVariableName == "customer")
            {
                // The second argument arrives as a string literal, read through
                // StringLiteralValue.
                return arguments[1].StringLiteralValue == Customer;
            }
            throw new MfObjectAnalyzerParserException("Unknown function " + functionName + ".");
        }
    }

    static class Program
    {
        static void Main()
        {
            var title = new VariableAssignment("title");
            title.AddValue(new TextValueMetadataSuggestion("Title", "Invoice 2026-114", 0.9));
            title.AddValue(new TextValueMetadataSuggestion("Title", "Receipt", 0.6));
            var amount = new VariableAssignment("amount");
            amount.AddValue(new IntValueMetadataSuggestion("Amount", 250, 0.8));
            amount.AddValue(new IntValueMetadataSuggestion("Amount", 90, 0.7));
            var due = new VariableAssignment("due");
            due.AddValue(new DateValueMetadataSuggestion("Due", 2026, 12, 31, 0.9));
            due.AddValue(new DateValueMetadataSuggestion("Due", 2025, 6, 1, 0.5));
            // This contextual variable gets no values; the tests show that AddValue on such a
            // variable throws. It reaches the host as a contextual-variable argument.
            var customer = new VariableAssignment("customer", VariableType.ContextualFunctionRefVariable);

            // The Parser writes its messages into this dashboard data.
            var parser = new Parser(new LoggableDashboardMessageData());
            var compiled = parser.Parse(
                "Matches($title, \"^Invoice\") && ($amount >= \"100\" || $due < \"2026-01-01\") && IsCustomer($customer, \"Acme\")");
            // Title, amount and due give 2×2×2 = 8 combinations. Matches passes only the first
            // title. Amount 250 passes on its own, and amount 90 passes only with the earlier due
            // value, so three combinations should satisfy.
            var result = parser.Evaluate(null, new List<VariableAssignment> { title, amount, due, customer }, new CustomerContext(),
                out var satisfying, out var remaining);

            Console.WriteLine("Compiled:  " + compiled);
            Console.WriteLine("Result:    " + result);
            Console.WriteLine("Satisfying combinations:");
            Print(satisfying);
            Console.WriteLine("Remaining combinations:");
            Print(remaining);
        }

        /// <summary>
        /// Prints one line per combination, with name=value pairs joined by commas.
        /// </summary>
        static void Print(List<VariableValueList> combinations)
        {
            foreach (var combination in combinations)
            {
                var values = new List<string>();
                foreach (var assignment in combination.assignments)
                {
                    values.Add(assignment.Name + "=" + Show(assignment.ValueOrNull));
                }
                Console.WriteLine("  " + string.Join(", ", values));
            }
        }

        /// <summary>
        /// The default branch covers a null ValueOrNull, as the contextual variable has, and any
        /// other suggestion type.
        /// </summary>
        static string Show(MetadataSuggestion? value)
        {
            switch (value)
            {
                case TextValueMetadataSuggestion text: return "\"" + text.DisplayValue + "\"";
                case IntValueMetadataSuggestion number: return number.IntegerValue.ToString();
                // D4/D2 pad the parts, so month 6 prints as 06.
                case DateValueMetadataSuggestion date: return $"{date.Year:D4}-{date.Month:D2}-{date.Day:D2}";
                default: return "(host)";
            }
        }
    }
}
