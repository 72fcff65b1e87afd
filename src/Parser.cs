/*
 * Compiles a boolean expression over string literals, $variables and name(args) calls into a
 * compact encoded string, then evaluates it for every combination of candidate variable values.
 * Parse runs once: literals become S<n>, whitespace is removed, a quick syntax check runs,
 * variables become V<n>, and calls become F<n>; each number indexes the matching term list kept in
 * the instance. Evaluate then builds combination rows from the supplied assignments, evaluates
 * each row through a per-row evaluator that uses those lists and a caller-supplied function
 * evaluator, and splits the rows into satisfying and remaining sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using MFiles.Extensibility.IntelligenceServices;
using MFiles.VAF.Configuration.Logging;
using MFiles.AIVaultAppFramework.Models;
using OaBoolExpParser;

namespace MfOaBoolExpParser
{
    [ExcludeFromCodeCoverage]
    internal static class BuildVersion
    {

        public const int MAJOR = 25;
        public const int MINOR = 5;
        public const int BUILD = 2;
        public const int PATCH = 0;
        public const string VERSION_STRING = "25.5.2.0";
        public const string SEMVER_STRING = "25.5.2";
        public const string BRANCH = "main";
    }

    /// <summary>
    /// Raised for syntax errors found while parsing and for bad variable use found while
    /// evaluating.
    /// </summary>
    public class MfObjectAnalyzerParserException : System.Exception
    {
        public MfObjectAnalyzerParserException() : base() { }
        public MfObjectAnalyzerParserException(string message) : base(message) { }
        public MfObjectAnalyzerParserException(string message, System.Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// One instance serves one expression: Parse fills the term lists and
    /// PreCompiledExpressionString, and Evaluate then reads them on every call.
    /// </summary>
    public class Parser
    {
    
        /// <summary>
        /// Set by the first Parse call; without it a second call would append to the term lists
        /// while numbering its tokens from zero again, so its tokens would point at the first
        /// expression's terms.
        /// </summary>
        private bool isParseCalled;

        /// <summary>
        /// Encoded result of Parse, e.g. V0==S0&amp;&amp;F0; null until Parse has run, and read by
        /// every row evaluation.
        /// </summary>
        internal string? PreCompiledExpressionString { get; set; }
        public LoggableDashboardMessageData DashboardMessageData { get; internal set; }

        /// <summary>
        /// The number after an S, V or F token in the encoded string is the index into the matching
        /// list below.
        /// </summary>
        private List<StringLiteralTerm>  stringLiteralTerms = new List<StringLiteralTerm>();
        private List<VariableTerm>       variableTerms      = new List<VariableTerm>();
        private List<FunctionTerm>      functionTerms      = new List<FunctionTerm>();
        /// <summary>
        /// When true, Parse also logs each intermediate string and the terms extracted at each
        /// stage.
        /// </summary>
        private Boolean RecordDebugInformation { get; }

        public Parser(LoggableDashboardMessageData dashboardMessageData, Boolean recordDebugInformation = false)
        {
            RecordDebugInformation = recordDebugInformation;
            DashboardMessageData   = dashboardMessageData;
        }

        // returns with work string
        private String ParseLiteralStrings(String exp)
        {
            // Replaces each double-quoted literal with S<n>, numbered in order of appearance, and
            // stores its text; characters inside literals are dropped from the output. Example: $a
            // == "x y" gives $a == S0, with x y stored as literal 0.
            int stringLitSeq = 0;
            bool insideLiteralString = false;
            // Index of the current literal's opening quote, used to cut out its text and to quote
            // the rest of the input in error messages.
            int  lastInLiteral = 0;
            string parsedExp = "";
            for (int i = 0; i < exp.Length; ++i)
            {
                if (!insideLiteralString && exp[i] == '"')
                {
                    insideLiteralString = true;
                    lastInLiteral = i;
                } else if (insideLiteralString && exp[i] == '\\')
                {
                    // Inside a literal a backslash must be followed by another backslash or a
                    // quote; anything else, or a backslash as the last character, throws.
                    if (i+1 == exp.Length || exp[i+1] != '\\' && exp[i+1] != '"') {
                        throw new MfObjectAnalyzerParserException("Bad literal string escape sequence (at char " + i + ", starting from \"" + exp.Substring(lastInLiteral) 
                            + "\"); the only allowed escape sequences are \"\\\\\" and \"\\\"\".");
                    }
                    ++i; //escaped char is skipped, not analyzed
                } else if (insideLiteralString && exp[i] == '"')
                {
                    insideLiteralString = false;
                    // The stored literal keeps its escape sequences as written; a text value is
                    // unescaped when it is compared, and Matches unescapes its pattern itself.
                    String literalString = exp.Substring(lastInLiteral + 1, i - lastInLiteral - 1);

                    // stringLitSeq counts literals, so it equals the index the literal gets in
                    // stringLiteralTerms.
                    parsedExp += "S" + stringLitSeq++;
                    stringLiteralTerms.Add(new StringLiteralTerm(literalString));
                }
                else if (!insideLiteralString)
                {
                    parsedExp += exp[i].ToString(); // copy letter to the output
                }
            }
            // Reaching the end while still inside a literal means an opening quote was never
            // closed.
            if (insideLiteralString) {
                throw new MfObjectAnalyzerParserException("Unclosed literal string.");
            }

            return parsedExp;
        }

        private String ParseVariables(String exp)
        {
            // Replaces each $name with V<n>, where the name is the run of letters, digits and
            // underscores after the $; a repeated name reuses the index of its first occurrence.
            // Example: $a==S0&&$b!=$a gives V0==S0&&V1!=V0.
            int variableSeq = 0;
            bool insideVariable = false;
            int lastInVariable = 0;
            String parsedExp = "";
            // The loop runs one place past the end, so a $name that ends the string is closed too.
            for (int i = 0; i <= exp.Length; ++i)
            {
                if (!insideVariable && i < exp.Length && exp[i] == '$')
                {
                    insideVariable = true;
                    lastInVariable = i;
                }
                else if (insideVariable && (i == exp.Length || !char.IsLetterOrDigit(exp[i]) && exp[i] != '_'))
                {
                    insideVariable = false;
                    // A $ with no name characters after it gives an empty name, which is still
                    // recorded as a variable.
                    String variableName = exp.Substring(lastInVariable+1, i - lastInVariable-1);
                    int j;
                    // Case-sensitive linear search for an earlier variable with the same name.
                    for (j = 0;  j < variableTerms.Count; ++j) {
                        if (variableTerms[j].Name.Equals(variableName)) {
                            break;
                        }
                    }
                    if (j < variableTerms.Count) { // exists
                        parsedExp += "V" + j;
                    } else { // does not
                        // variableSeq grows only for new names, so it stays equal to the list
                        // index of the term just added.
                        parsedExp += "V" + variableSeq++;
                        variableTerms.Add(new VariableTerm(variableName));
                    }
                    // Steps back so the character that ended the name is copied on the next pass.
                    --i;
                }
                else if (!insideVariable && i < exp.Length)
                {
                    parsedExp += exp[i].ToString();
                }
            }

            return parsedExp;        
        }

        /// <summary>
        /// Returns the run of letters, digits and underscores directly before the '(' at i. It
        /// returns an empty string when the '(' starts the string or follows any other character,
        /// which marks a plain grouping bracket. Example: in V0&amp;&amp;f(V1) the '(' at 5 yields
        /// f; in V0&amp;&amp;(V1) the '(' at 4 yields an empty string.
        /// </summary>
        private String CheckIfAcceptableFunctionName(String exp, int i) {
            if (i == 0) return "";
            int firstChar = i-1;
            for (var j = i-1; j >= 0; --j)
            {
                if (!char.IsLetterOrDigit(exp[j]) && exp[j] != '_') {
                    if (j == firstChar) return "";
                    break;
                }
                firstChar = j;
            }
            return exp.Substring(firstChar, i - firstChar).Trim();
        }

        /// <summary>
        /// Replaces each name(args) call with F&lt;n&gt; and stores the comma-separated argument
        /// text as it stands, which by now consists of S and V tokens; grouping brackets are copied
        /// unchanged. Example: V0==S0&amp;&amp;f(V1,S1) gives V0==S0&amp;&amp;F0, with arguments V1
        /// and S1.
        /// </summary>
        private String ParseFunctions(String exp) {
            int functionSeq = 0; 
            String parsedExp = "";
            for (var i = 0; i < exp.Length; ++i)
            {
                if (exp[i] == '(')
                {
                    String functionName = CheckIfAcceptableFunctionName(exp, i);
                    if (!String.IsNullOrEmpty(functionName))
                    {
                        // The argument list runs from the '(' to the first ')' after it.
                        int j = i + exp.Substring(i).IndexOf(')');
                        if (j == -1) {
                            throw new MfObjectAnalyzerParserException("Function " + functionName + " is missing the closing ')' char.");
                        }
                        String acc = exp.Substring(i + 1, j - i - 1);
                        // An empty call f() yields one empty-string argument.
                        var row = acc.Split(',');
                        if (row.Length == 0) {
                            throw new MfObjectAnalyzerParserException("Function " + functionName + " is missing arguments.");
                        }
                        var ctxFunction = new FunctionTerm(functionName);
                        foreach (var symbolicRowTerm in row) {
                            ctxFunction.termReferences.Add(symbolicRowTerm);
                        }

                        // The name was already copied to the output one character at a time, so it
                        // is cut off the end before the F token is appended.
                        parsedExp        = parsedExp.Substring(0, parsedExp.Length - functionName.Length);
                        functionTerms.Add(ctxFunction);
                        parsedExp       += "F" + functionSeq++;

                        // Moves i onto the closing ')', which the loop increment then steps past,
                        // so the argument text is not copied.
                        i += acc.Length + 1;
                    }
                    else {
                        parsedExp += exp[i].ToString();
                    }
                }
                else {
                    parsedExp += exp[i].ToString();
                }
            }

            return parsedExp;
        }


        // parses the expression and saves its code, so to avoid re-parsing when evaluating it multiple times
        public String Parse(String exp)
        {
            if (isParseCalled) {
                throw new MfObjectAnalyzerParserException("Multiple Parse() calls --- but the method may be called only once.");
            }
            isParseCalled = true;

            // Literals are extracted first so that quotes, $, brackets, '=' and whitespace inside
            // them are hidden from every later step.
            String expWithStringsParsed = ParseLiteralStrings(exp);

            if (RecordDebugInformation) {
                DashboardMessageData.AddMsg("expWithStringsParsed: " + expWithStringsParsed);
                
                DashboardMessageData.AddMsg("String literals: ");
                foreach (StringLiteralTerm item in stringLiteralTerms) {
                    DashboardMessageData.AddMsg("[" + item.Value.ToString() + "]");
                }   
            }

            // Whitespace is removed only after literal extraction, so spaces inside literals
            // survive while the later scanners can assume tokens and operators are adjacent.
            expWithStringsParsed = Regex.Replace(expWithStringsParsed, @"\s+", "");
            // The check runs before variables are encoded, so it sees the operators as written but
            // no literal text.
            CheckHeuristicValidationErrors(expWithStringsParsed);

            String expWithVariablesParsed = ParseVariables(expWithStringsParsed);

            if (RecordDebugInformation) {
                DashboardMessageData.AddMsg("expWithVariablesParsed: " + expWithVariablesParsed);

                DashboardMessageData.AddMsg("Variables: ");
                foreach (VariableTerm item in variableTerms) {
                    DashboardMessageData.AddMsg("[" + item.Name + "] ");
                }
            }

            // Functions are encoded last because their argument text must already consist of S and
            // V tokens.
            String expWithFunctionsParsed = ParseFunctions(expWithVariablesParsed);

            if (RecordDebugInformation) {
                DashboardMessageData.AddMsg("expWithFunctionsParsed: " + expWithFunctionsParsed);

                DashboardMessageData.AddMsg("Functions: ");
                foreach (FunctionTerm item in functionTerms) {
                    DashboardMessageData.AddMsg("[" + item.Name + "]");
                    foreach (String term in item.termReferences) {
                        DashboardMessageData.AddMsg("\t[" + term + "]");
                    }
                }
            }

            // This message is logged whether or not debug recording is on.
            DashboardMessageData.AddMsg("Result Precompiled expression string: " + expWithFunctionsParsed);

            PreCompiledExpressionString = expWithFunctionsParsed;

            return expWithFunctionsParsed;
        }

        /// <summary>
        /// Coarse checks on the whitespace-free string: a lone '=' that is not part of ==, !=,
        /// &lt;= or &gt;= throws, as do unbalanced brackets and any of . ^ : ; - + * / outside
        /// literals. Example: $a=S0 throws at the '=', while $a!=S0 passes because '!' precedes it.
        /// </summary>
        private void CheckHeuristicValidationErrors(String s) {
            int bracketCount = 0;
            for (int i = 0; i < s.Length; ++i) {
                // The first and last characters are skipped so the neighbour lookups stay inside
                // the string.
                if (i > 0 && i < s.Length-1 && s[i] == '=') {
                    if (s[i - 1] != '!' && s[i - 1] != '<' && s[i - 1] != '>' && s[i - 1] != '=' &&
                        s[i + 1] != '=')
                    {
                        throw new MfObjectAnalyzerParserException("Equality comparison should be done using ==, not =.");
                    }
                }

                if (s[i] == '(') ++bracketCount;
                if (s[i] == ')') --bracketCount;

                if (s[i] == '.' || s[i] == '^' || s[i] == ':' || s[i] == ';' || s[i] == '-' || s[i] == '+' || s[i] == '*' || s[i] == '/') {
                    throw new MfObjectAnalyzerParserException("Illegal character outside string literal ("
                        + s[i] + ". Please encode all static values using string literals, e.g., \"100.12\" or \"2018-01-28\".");     
                }
            }
            // The bracket count is compared with zero only after the whole scan.
            if (bracketCount != 0) {
                throw new MfObjectAnalyzerParserException("Bad use of brackets (...).");
            }
        }

        /// <summary>
        /// Evaluates the parsed expression once per combination row. Rows in variableValues (null
        /// means none) are extended with the expression's own variables from
        /// newVariableAssignments, each row is evaluated, and the rows are split into
        /// satisfyingCombinations and remainingCombinations. Returns true when at least one row
        /// satisfies the expression. Parse must have run first, since each row evaluation reads
        /// PreCompiledExpressionString.
        /// </summary>
        public Boolean Evaluate(List<VariableValueList>? variableValues, List<VariableAssignment> newVariableAssignments, IContextualFunctionEvaluator evaluatorImpl,
            out List<VariableValueList>? satisfyingCombinations, out List<VariableValueList>? remainingCombinations,
            Boolean computeSatisfyingCombinations = true)
        {
            // Duplicate names are rejected up front, before any row is built.
            List<String> definedVariables = new List<string>();
            foreach (VariableAssignment item in newVariableAssignments) {
                if (definedVariables.Contains(item.Name)) {
                    throw new MfObjectAnalyzerParserException("Variable " + item.Name + " is ambiguous since defined with multiple assignments.");
                }
                definedVariables.Add(item.Name);
            }

            if (variableValues == null) {
                variableValues = new List<VariableValueList>();
            }

            // Iteratively add all variables occurring in the expression to the combinations
            foreach (var va in newVariableAssignments) {
                // Only variables that appear in the expression are multiplied in here; the helper
                // may replace the list, hence the ref.
                Boolean added = false;
                foreach (var varTerm in variableTerms) {
                    if (varTerm.Name.Equals(va.Name)) {
                        added = true;
                    }
                }
                if (added) AddNewVariableAssignmentToCombinations(ref variableValues, va);
            }

            // Debug log of each row: variable name and value confidence, or null for
            // contextual-function variables.
            DashboardMessageData.AddMsg("Combinations:", LogLevel.Debug);
            foreach (var list in variableValues) {
                foreach (var item in list.assignments)
                {
                    DashboardMessageData.AddMsg("\t\t[ [" + item.Name + "] [" + (item.ValueOrNull == null ? "null" : item.ValueOrNull.Confidence.ToString()) + "] ]");
                }
            }


            // With no rows at all, for example when no expression variable was assigned and none
            // were passed in, nothing is evaluated and false is returned.
            Boolean anySatisfying = false;

            satisfyingCombinations = new List<VariableValueList>();
            remainingCombinations  = new List<VariableValueList>();
            // Each row goes to exactly one of the two output lists.
            foreach (VariableValueList combination in variableValues) {
                if (EvaluateCombination(combination, evaluatorImpl)) {
                    satisfyingCombinations.Add(combination);
                    anySatisfying = true;
                } else {
                    remainingCombinations.Add(combination);
                }
            }

            if (computeSatisfyingCombinations)
            {
                // Iteratively add the variables not occurring in the expression to the combinations;
                // they have no effect on the evaluation, therefore they are only added at the end.

                foreach (var va in newVariableAssignments) {
                    Boolean added = false;
                    foreach (var varTerm in variableTerms)
                    {
                        if (varTerm.Name.Equals(va.Name))
                        {
                            added = true;
                        }
                    }
                    if (added == false)
                    {
                        // Lists are extended only when non-empty, because extending an empty list
                        // would create a row from nothing.
                        if (satisfyingCombinations.Count > 0)
                        {
                            AddNewVariableAssignmentToCombinations(ref satisfyingCombinations, va);
                        }
                        if (remainingCombinations.Count > 0)
                        {
                            AddNewVariableAssignmentToCombinations(ref remainingCombinations, va);
                        }
                    }
                }
            } else {
                // When the caller skips the satisfying set it is returned as null, while
                // remainingCombinations is still filled.
                satisfyingCombinations = null;
            }
            return anySatisfying;
        }


        /// <summary>
        /// Adds one variable to every row. A contextual-function variable, or one with exactly one
        /// value, is appended to each existing row, and a single empty row is created first if
        /// there are none. Otherwise the rows are multiplied by the variable's values: each value
        /// gets a copy of every row with that value appended. Example: rows [a=1] and [a=2] with b
        /// having values x and y become [a=1,b=x], [a=2,b=x], [a=1,b=y], [a=2,b=y].
        /// </summary>
        private void AddNewVariableAssignmentToCombinations(ref List<VariableValueList> combinations, VariableAssignment va)
        {
            var numberOfValues = va.Values.Count;
            if (va.VariableType == VariableType.ContextualFunctionRefVariable || numberOfValues == 1) {

                // in here "1" is interpreted as "if there is only one value, then use it" - process ALL combination rows

                if (combinations.Count == 0) 
                {
                    // The empty row gives the variable somewhere to go when it is the first one
                    // added.
                    VariableValueList list = new VariableValueList();
                    combinations.Add(list);
                }

                foreach (var combination in combinations)
                {
                    if (va.VariableType == VariableType.ContextualFunctionRefVariable)
                    {
                        // Contextual-function variables carry no value; the row only records their
                        // name.
                        combination.assignments.Add(new VariableValueAssignment(va.Name, null));
                    }
                    else
                    {
                        combination.assignments.Add(new VariableValueAssignment(va.Name, va.Values[0]));
                    }
                }
                return;
            }

            if (combinations.Count == 0)
            {
                // With no rows yet, each value starts its own row.
                foreach (var sug in va.Values)
                {
                    VariableValueList list = new VariableValueList();
                    list.assignments.Add(new VariableValueAssignment(va.Name, sug));
                    combinations.Add(list);
                }
                return;
            }
            // a bit ugly loops for multiplying the number of combinations:

            List<VariableValueList> combs = new List<VariableValueList>();
            // A regular variable with no values produces no rows here or in the branch above, so
            // the whole list ends up empty.
            foreach (var sug in va.Values) 
            {
                List<VariableValueList> currentTempCombinations = new List<VariableValueList>();
                foreach (var combination in combinations)
                {
                    VariableValueList list = new VariableValueList();
                    // Earlier assignments are copied into new objects, so rows made for different
                    // values do not share those entries.
                    foreach (var assignment in combination.assignments)
                    {
                        list.assignments.Add(new VariableValueAssignment(assignment.Name, assignment.ValueOrNull));
                    }
                    currentTempCombinations.Add(list);
                }

                // One assignment object is shared by every row made for this value.
                VariableValueAssignment newVarVavAssignment = new VariableValueAssignment(va.Name, sug);
                foreach (var combination in currentTempCombinations)
                {
                        combination.assignments.Add(newVarVavAssignment);
                        combs.Add(combination);
                    }
            }
            // The caller's reference is replaced with the multiplied list; the old rows themselves
            // are left unchanged.
            combinations = combs;
        }

        /// <summary>
        /// Builds a fresh evaluator for one row from the encoded string and the three term lists
        /// filled by Parse, runs it with the caller's function evaluator, and logs the expression
        /// and the result.
        /// </summary>
        private Boolean EvaluateCombination(VariableValueList combination, IContextualFunctionEvaluator evaluatorImpl) {
            String exp = PreCompiledExpressionString;
            FunctionSymbolEvaluator interpreter = new FunctionSymbolEvaluator(
                DashboardMessageData,
                combination,
                exp,
                stringLiteralTerms, variableTerms, functionTerms);
            Boolean result = interpreter.Evaluate(evaluatorImpl);
            DashboardMessageData.AddMsg("  Eval=" + exp);

            DashboardMessageData.AddMsg("  Eval=" + result.ToString());
            return result;
        }
    }
}
