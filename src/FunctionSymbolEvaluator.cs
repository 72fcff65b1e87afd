/*
 * Decides whether an encoded Boolean expression holds by rewriting its text in three passes, in a
 * fixed order. First each F function call is computed, built-in names here and others through the
 * caller's evaluator, and its span is replaced by 1 or 0. Then each comparison between V variables
 * and S string literals is computed and replaced the same way, with a literal converted to the
 * type of the variable it meets. Finally parentheses, !, && and || are reduced as text until one
 * character is left. Variable values are looked up by name in VarValueAssignments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using MFilesAPI;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration;
using MFiles.Extensibility;
using MFiles.AIVaultAppFramework.Models;


using MFiles.Extensibility.Framework.IntelligenceServices;
using MFiles.Extensibility.IntelligenceServices;
using System.Text.RegularExpressions;


namespace MfOaBoolExpParser
{
    class FunctionSymbolEvaluator : SymbolEvaluator
    {
        /// <summary>
        /// Built-in function names are matched with string.Equals, so case must be exact;
        /// "hassomevalue" is not built in and goes to the caller's evaluator instead.
        /// </summary>
        static string functionNameHasSomeValue = "HasSomeValue";
        static string functionNameMatches = "Matches";
        static string functionNameHasConfidenceGe = "HasConfidenceGE";

		/// <summary>
		/// Lookup tables for the indices written in the expression: S3 means StringLiteralTerms[3]
		/// and V3 means VariableTerms[3], while FunctionTerms is paired with the F markers by their
		/// order of appearance, not by a number.
		/// </summary>
		public List<StringLiteralTerm> StringLiteralTerms { get; }
		public List<VariableTerm> VariableTerms { get; }
		public List<FunctionTerm> FunctionTerms { get; }
		Dictionary<string, bool> functionTermEvaluations = new Dictionary<string, bool>();

		public FunctionSymbolEvaluator(
			LoggableDashboardMessageData dashboardMessageData,
			VariableValueList varList,
			string encodedExpression,
			List<StringLiteralTerm> stringLiteralTerms,
			List<VariableTerm> variableTerms,
			List<FunctionTerm> functionTerms) : base(dashboardMessageData, varList, encodedExpression)
		{
            this.dashboardMessageData = dashboardMessageData;
            
            StringLiteralTerms = stringLiteralTerms;
            VariableTerms = variableTerms;
            FunctionTerms = functionTerms;

		}

		/// <summary>
		/// Returns true only when the fully reduced string is exactly "1". A result of "0", or any
		/// other single character, gives false; text that cannot be reduced throws in
		/// EvaluateAllConnectivesAndGroups. The prefix pass must run first because its symbol
		/// positions are found in the untouched EncodedExpression.
		/// </summary>
		internal bool Evaluate(IContextualFunctionEvaluator evaluatorImpl)
		{
            var expWorkingString = EncodedExpression;

            // Evaluate prefix symbols.
            expWorkingString = EvaluateAllPrefixFunctions(evaluatorImpl, expWorkingString);

            // Evaluate infix symbols.
            expWorkingString = EvaluateAllInfixFunctions(expWorkingString);

            // Evaluate all logical connectives and groups.
            expWorkingString = EvaluateAllConnectivesAndGroups(expWorkingString);

            // The whole expression evaluates to true.
            if (expWorkingString.Equals("1"))
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Repeats cheap rewrites until nothing changes: each pass collapses parenthesised digits
		/// and negated digits, then performs one connective reduction. For example
		/// "!(1||0)&amp;&amp;1" becomes "!(1)&amp;&amp;1" after the || step, then "0&amp;&amp;1" on
		/// the next pass through "(1)" to "1" and "!1" to "0", and finally "0".
		/// </summary>
		internal string EvaluateAllConnectivesAndGroups(string expWorkingString)
		{
            var moreToEvaluate = false;

            do 
            {
                // A group is collapsed only once its content is a single digit, so an outer ! or
                // connective can see that digit on the following pass.
                expWorkingString = Regex.Replace(expWorkingString, @"\(1\)", "1");
                expWorkingString = Regex.Replace(expWorkingString, @"\(0\)", "0");

                // The following replacements should be done only after all function values
                // have been evaluated. Otherwise it may change function arguments 
                // unexpectedly.
                expWorkingString = Regex.Replace(expWorkingString, @"\!1", "0");
                expWorkingString = Regex.Replace(expWorkingString, @"\!0", "1");

                // False means no connective pair was found anywhere; a lone digit such as "0"
                // therefore leaves the loop on its first pass.
                moreToEvaluate = EvaluateNextConnectiveOrGroup(ref expWorkingString);
                // Leftover text such as "(1" or "1&&" cannot shrink further, so anything but a
                // single character is an error; an empty expression fails here too.
                if(!moreToEvaluate && expWorkingString.Length != 1)
                    throw new MfObjectAnalyzerParserException("The expression cannot be evaluated because it includes unrecognized symbols.");
            }
            while(moreToEvaluate);

			return expWorkingString;
		}


		/// <summary>
		/// Performs one reduction and reports whether it did. It tries the four &amp;&amp; digit
		/// pairs before the four || pairs and replaces every occurrence of the first pattern that
		/// matches. Trying &amp;&amp; first gives it precedence between adjacent digits:
		/// "0||1&amp;&amp;0" becomes "0||0" and then "0". Only digits directly beside the operator
		/// count, so ")&amp;&amp;1" is left for a later pass once the group has collapsed.
		/// </summary>
		internal bool EvaluateNextConnectiveOrGroup(ref string expWorkingString)
        {
            // Regex.Replace scans left to right without overlap, so "1&&1&&1" becomes "1&&1" on
            // this call and needs another pass.
            if (Regex.Match(expWorkingString, @"0\&\&0").Success)
            {
                expWorkingString = Regex.Replace(expWorkingString, @"0\&\&0", "0");
                return true;
            }
            if (Regex.Match(expWorkingString, @"0\&\&1").Success)
            {
                expWorkingString = Regex.Replace(expWorkingString, @"0\&\&1", "0");
                return true;
            }
            if (Regex.Match(expWorkingString, @"1\&\&0").Success)
            {
                expWorkingString = Regex.Replace(expWorkingString, @"1\&\&0", "0");
                return true;
            }
            if (Regex.Match(expWorkingString, @"1\&\&1").Success)
            {
                expWorkingString = Regex.Replace(expWorkingString, @"1\&\&1", "1");
                return true;
            }


            if (Regex.Match(expWorkingString, @"0\|\|0").Success)
            {
                expWorkingString = Regex.Replace(expWorkingString, @"0\|\|0", "0");
                return true;
            }
            if (Regex.Match(expWorkingString, @"0\|\|1").Success)
            {
                expWorkingString = Regex.Replace(expWorkingString, @"0\|\|1", "1");
                return true;
            }
            if (Regex.Match(expWorkingString, @"1\|\|0").Success)
            {
                expWorkingString = Regex.Replace(expWorkingString, @"1\|\|0", "1");
                return true;
            }
            if (Regex.Match(expWorkingString, @"1\|\|1").Success)
            {
                expWorkingString = Regex.Replace(expWorkingString, @"1\|\|1", "1");
                return true;
            }
            return false;
        }


		/// <summary>
		/// Computes every comparison left after the prefix pass and splices its 1 or 0 back into
		/// the string. Each token names its operands as V or S plus an index held in object1Id and
		/// object2Id. Two variables are compared directly, so their suggestion types must already
		/// agree, while a literal is first parsed into the type of the variable beside it.
		/// </summary>
		internal string EvaluateAllInfixFunctions(
			string expWorkingString)
		{
			// The symbols are found in the string produced by the prefix pass, so their start
			// positions match the text rebuilt below.
			List<InfixFunctionSymbol> tokens =
				GetInfixSymbols(expWorkingString);

            MetadataSuggestion refValue;
            VariableTerm vt;
            StringLiteralTerm slt;
            VariableTerm vt1;
            VariableTerm vt2;
            VariableValueAssignment vva;
            VariableValueAssignment vva1;
            VariableValueAssignment vva2;

            for (var i = 0; i < tokens.Count; i++)
            {
                var symbol = tokens[i];

                // left operand is variable
                // right operand is string literal
                if (symbol.object1[0] == 'V' && symbol.object2[0] == 'S')
                {
                    // left operand
                    vt = VariableTerms[symbol.object1Id];
                    // right operand
                    slt = StringLiteralTerms[symbol.object2Id];

                    // Get var value. This is MDS type we use to define the string literal type.
                    vva = VarValueAssignments.FindAssingmentByName(vt.Name);
                    // The variable's value decides how the literal is parsed, so V0=="3" compares
                    // integers when V0 holds an integer suggestion and text when it holds text. If
                    // the variable has no value, ValueOrNull is null and the conversion throws
                    // "Unknown datatype." before EvaluateSingleInfixFunction's own null check is
                    // reached.
                    refValue = CreateTypedMdsValueFromStringLiteral(vva.ValueOrNull, slt.Value);
                    // This is similar statement to the MFSymbolEvaluated class, but
                    // the first operand should be extracted from varList instead of
                    // pulled from an MFIdentifier.
                    symbol.truthValue =
                        EvaluateSingleInfixFunction(symbol.functionSymbol, vva.ValueOrNull, refValue);
                }
                // left operand is string literal
                // right operand is variable
                else if (symbol.object1[0] == 'S' && symbol.object2[0] == 'V')
                {
                    // right operand
                    vt = VariableTerms[symbol.object2Id];
                    // left operand
                    slt = StringLiteralTerms[symbol.object1Id];

                    // Get var value.
                    vva = VarValueAssignments.FindAssingmentByName(vt.Name);
                    // The literal's value is passed first, so `"5" < V0` tests 5 < V0.
                    refValue = CreateTypedMdsValueFromStringLiteral(vva.ValueOrNull, slt.Value);
                    symbol.truthValue =
                        EvaluateSingleInfixFunction(symbol.functionSymbol, refValue, vva.ValueOrNull);
                }
                // left operand is a variable
                // right operand is a variable
                else if (symbol.object1[0] == 'V' && symbol.object2[0] == 'V')
                {
                    // left operand is variable
                    vt1 = VariableTerms[symbol.object1Id];
                    // Get var value
                    vva1 = VarValueAssignments.FindAssingmentByName(vt1.Name);

                    // right operand is variable
                    vt2 = VariableTerms[symbol.object2Id];
                    // Get var value
                    vva2 = VarValueAssignments.FindAssingmentByName(vt2.Name);

                    // From the defined variable values do the comparison
                    // of the two representative types.
                    symbol.truthValue =
                        EvaluateSingleInfixFunction(symbol.functionSymbol, vva1.ValueOrNull, vva2.ValueOrNull);
                }
                // something else
                else
                {
                    // Reached for a comparison of two literals (S against S) or for any operand
                    // whose marker is neither V nor S.
                    throw new MfObjectAnalyzerParserException($"Bad use of infix function {symbol.functionSymbol}.");
                }
            }


			// Replace the infix symbols with resulting value strings.
			// This is done from left to right for each term and F
			// symbol in the expression.			
			if(tokens.Count > 0)
			{
				// Rebuilds the string in one left-to-right walk, which relies on the tokens being
				// ordered by startIndex, not overlapping, and referring to positions in the
				// current expWorkingString. Example: "(V0==S1)" with one token at startIndex 1,
				// length 6 and truthValue true: "(" is copied, position 1 emits "1", and the tail
				// from index 7 adds ")", giving "(1)".
				string workingStagingBuffer = "";
				int tokensIndex = 0;
				for (var i = 0; i < expWorkingString.Length; i++) 
				{
					var currentInfixSymbol = tokens[tokensIndex];
					if(i >= currentInfixSymbol.startIndex)
					{
						workingStagingBuffer +=
							currentInfixSymbol.truthValue ? "1" : "0";
						// When more tokens remain, skipping length-1 plus the loop's own increment
						// lands just past the replaced span.
						tokensIndex++;
						if(tokensIndex >= tokens.Count)
						{
							// Add the rest of the unprocessed expression string.
							workingStagingBuffer +=
								expWorkingString.Substring(i+currentInfixSymbol.length);
							break;
						}
						else
						{
							// Continue from the next termid, i.e. F.
							i += currentInfixSymbol.length-1;
						}
					}
					else
					{
						workingStagingBuffer +=expWorkingString[i];
					}
				}
				expWorkingString = workingStagingBuffer;
            }

			return expWorkingString;
		}

		// Creates typed value from string literal. The type is inferrd from refValue.
		internal MetadataSuggestion CreateTypedMdsValueFromStringLiteral(MetadataSuggestion refValue, string slValue)
        {
			MetadataSuggestion mdsValue;

			if (refValue is TextValueMetadataSuggestion)
			{
				// Escaping is removed from text literals, so \" written in the expression compares
				// equal to a plain double quote in the variable's value.
				mdsValue = new TextValueMetadataSuggestion("foo", OaParserHelper.UnescapeSpecialChars(slValue), 1.0);
            }
			else if (refValue is BooleanValueMetadataSuggestion)
			{
				bool boolValue;
                // Accepted spellings, ignoring case, are yes, true or 1 for true and no, false or
                // 0 for false; anything else, such as "y", throws.
                if (slValue.Equals("yes", StringComparison.InvariantCultureIgnoreCase) ||
                    slValue.Equals("true", StringComparison.InvariantCultureIgnoreCase) ||
                    slValue.Equals("1", StringComparison.InvariantCultureIgnoreCase))
                    boolValue = true;
                else if (slValue.Equals("no", StringComparison.InvariantCultureIgnoreCase) ||
                    slValue.Equals("false", StringComparison.InvariantCultureIgnoreCase) ||
                    slValue.Equals("0", StringComparison.InvariantCultureIgnoreCase))
                    boolValue = false;
                else
                    throw new MfObjectAnalyzerParserException($"Bad boolean string literal {slValue}.");
				mdsValue = new BooleanValueMetadataSuggestion("foo", boolValue, 1.0);
            }
			else if (refValue is DoubleValueMetadataSuggestion)
			{
				double dValue = -1.0;
				try {
					// NumberStyles.Float with the invariant culture accepts forms such as "-2.5"
					// or "1e3" but no thousands separators, and a comma decimal such as "2,5"
					// fails.
					dValue =
						double.Parse(slValue, NumberStyles.Float, CultureInfo.InvariantCulture);
				} catch (Exception) {
					throw new MfObjectAnalyzerParserException($"Bad double string literal {slValue}.");
				}
				mdsValue = new DoubleValueMetadataSuggestion("foo", dValue, 1.0);
            }
			else if (refValue is IntValueMetadataSuggestion)
			{
				int iValue = -1;
				try {
					// int.Parse with its default style takes only an optional sign and surrounding
					// white space, so "3.0", or a number outside the int range, is reported as a
					// bad int literal.
					iValue =
						int.Parse(slValue, CultureInfo.InvariantCulture);
				} catch (Exception) {
					throw new MfObjectAnalyzerParserException($"Bad int string literal {slValue}.");
				}
				mdsValue = new IntValueMetadataSuggestion("foo", iValue, 1.0);
            }
			else if (refValue is DateValueMetadataSuggestion)
			{
                try
                {
                    // The literal is read as year, month and day integers split on '-'. Fewer than
                    // three parts throws IndexOutOfRangeException, which is caught below, and
                    // parts beyond the third are ignored. The numbers are not range-checked here.
                    var dates = slValue.Split('-');
                    var year = int.Parse(dates[0], CultureInfo.InvariantCulture);
                    var month = int.Parse(dates[1], CultureInfo.InvariantCulture);
                    var day = int.Parse(dates[2], CultureInfo.InvariantCulture);

                    mdsValue = new DateValueMetadataSuggestion("foo", (ushort)year, (ushort)month, (ushort)day, 1.0);
                }
                catch (Exception ex)
                {
                    throw new MfObjectAnalyzerParserException($"Bad date string literal {slValue}." + $"Technical error: {ex.ToString()}");
                }
            }
            else if (refValue is TimeValueMetadataSuggestion)
            {
                try
                {
                    // Same scheme for times split on ':': "7:30:15" yields hour 7, minute 30 and
                    // second 15.
                    var times = slValue.Split(':');
                    var hour = int.Parse(times[0], CultureInfo.InvariantCulture);
                    var minute = int.Parse(times[1], CultureInfo.InvariantCulture);
                    var second = int.Parse(times[2], CultureInfo.InvariantCulture);

                    mdsValue = new TimeValueMetadataSuggestion("foo",(ushort)hour, (ushort)minute, (ushort)second, 1.0);
                }
                catch (Exception ex)
                {
                    throw new MfObjectAnalyzerParserException($"Bad time string literal {slValue}." + $"Technical error: {ex.ToString()}");
                }
            }
            else if (refValue is VaultReferenceMetadataSuggestion)
            {
                try
                {
                    // A reference literal is an object type and an object ID joined by '#':
                    // "101#42" gives Type 101 and ID 42.
                    var IDs = slValue.Split('#');
                    var objType = int.Parse(IDs[0], CultureInfo.InvariantCulture);
                    var objID = int.Parse(IDs[1], CultureInfo.InvariantCulture);

                    var objId = new ObjID();
                    objId.Type = objType;
                    objId.ID = objID;
                    mdsValue = new VaultReferenceMetadataSuggestion("foo", objId, 1.0);
                }
                catch (Exception ex)
                {
                    throw new MfObjectAnalyzerParserException($"Bad value list reference {slValue}." + $"Technical error: {ex.ToString()}");
                }
            
            }
            else
                throw new MfObjectAnalyzerParserException("Unknown datatype.");

            return mdsValue;
        }



        // Returns whether the infix function holds for the two values.
        internal bool EvaluateSingleInfixFunction(
            string functionSymbol, 
            MetadataSuggestion mds1,
            MetadataSuggestion mds2)
        {

            // A variable with no value reaches this point as null.
            if (mds1 == null || mds2 == null)
            {
                // Only the variable-to-variable path can arrive here with null, since the literal
                // paths already throw in CreateTypedMdsValueFromStringLiteral.
                throw new MfObjectAnalyzerParserException($"Missing value for infix Boolean function {functionSymbol}.");
            }
            Type mdsType = mds1.GetType();

			// If we find both arguments but they are not compatible,
			// we should throw exception.
			if (mdsType != mds2.GetType())
			{
                // The runtime types must be identical, so an int variable cannot be compared with
                // a double variable even though both are numeric.
                throw new MfObjectAnalyzerParserException($"Incompatible types for infix Boolean function. ");
            }

			if (mds1 is TextValueMetadataSuggestion)
			{
				var val1 = ((TextValueMetadataSuggestion)mds1).DisplayValue;
				var val2 = ((TextValueMetadataSuggestion)mds2).DisplayValue;

				// Text and Boolean values support only == and !=; any other operator, such as <,
				// gives false rather than throwing. string.Equals here is ordinal and
				// case-sensitive, so "Abc" and "abc" are unequal.
				if (functionSymbol.Equals("==") && val1.Equals(val2))
				{
                    return true;	                
                }
                else if (functionSymbol.Equals("!=") && !val1.Equals(val2))
                {
                    return true;	                
                }
                else
                {
                    return false;
                }

            }

			if (mds1 is BooleanValueMetadataSuggestion)
			{
				var val1 = ((BooleanValueMetadataSuggestion)mds1).BooleanValue;
				var val2 = ((BooleanValueMetadataSuggestion)mds2).BooleanValue;

				if (functionSymbol.Equals("==") && val1 == val2)
				{
                    return true;
                }
                else if (functionSymbol.Equals("!=") && val1 != val2)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }

			if (mds1 is DateValueMetadataSuggestion)
			{
				int year1 = ((DateValueMetadataSuggestion)mds1).Year;
				int month1 = ((DateValueMetadataSuggestion)mds1).Month;
				int day1 = ((DateValueMetadataSuggestion)mds1).Day;
				//
				int year2 = ((DateValueMetadataSuggestion)mds2).Year;
				int month2 = ((DateValueMetadataSuggestion)mds2).Month;
				int day2 = ((DateValueMetadataSuggestion)mds2).Day;
 
                // Dates are compared as DateTime values in the invariant culture's Gregorian
                // calendar. A stored part that cannot form a date, such as month 13, makes the
                // DateTime constructor throw ArgumentOutOfRangeException, which propagates
                // unchanged.
                var dt1 = new DateTime(year1, month1, day1, CultureInfo.InvariantCulture.Calendar);
                var dt2 = new DateTime(year2, month2, day2, CultureInfo.InvariantCulture.Calendar);

                if (functionSymbol.Equals("==") && dt1 == dt2)
				{
                    return true;
                }
                else if (functionSymbol.Equals("!=") && dt1 != dt2)
                {
                    return true;
                }
                else if (functionSymbol.Equals(">") && dt1 > dt2)
                {
                    return true;
                }
                else if (functionSymbol.Equals("<") && dt1 < dt2)
                {
                    return true;
                }
                else if (functionSymbol.Equals(">=") && dt1 >= dt2)
                {
                    return true;
                }
                else if (functionSymbol.Equals("<=") && dt1 <= dt2)
                {
                    return true;
                }
                else
                {
                    // Here and in the time, int and double branches, any operator outside the six
                    // listed gives false.
                    return false;
                }

            }

			if (mds1 is TimeValueMetadataSuggestion)
			{
				int hour1 = ((TimeValueMetadataSuggestion)mds1).Hour;
				int minute1 = ((TimeValueMetadataSuggestion)mds1).Minute;
				int second1 = ((TimeValueMetadataSuggestion)mds1).Second;
				//
				int hour2 = ((TimeValueMetadataSuggestion)mds2).Hour;
				int minute2 = ((TimeValueMetadataSuggestion)mds2).Minute;
				int second2 = ((TimeValueMetadataSuggestion)mds2).Second;

                // The day, month and year values do not matter to the comparison.
                var dt1 = new DateTime(1, 1, 1, hour1, minute1, second1, CultureInfo.InvariantCulture.Calendar);
                var dt2 = new DateTime(1, 1, 1, hour2, minute2, second2, CultureInfo.InvariantCulture.Calendar);

                if (functionSymbol.Equals("==") && dt1 == dt2)
                {
                    return true;
                }
                else if (functionSymbol.Equals("!=") && dt1 != dt2)
                {
                    return true;
                }
                else if (functionSymbol.Equals(">") && dt1 > dt2)
                {
                    return true;
                }
                else if (functionSymbol.Equals("<") && dt1 < dt2)
                {
                    return true;
                }
                else if (functionSymbol.Equals(">=") && dt1 >= dt2)
                {
                    return true;
                }
                else if (functionSymbol.Equals("<=") && dt1 <= dt2)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }

			if (mds1 is IntValueMetadataSuggestion)
			{
				int val1 = ((IntValueMetadataSuggestion)mds1).IntegerValue;
				int val2 = ((IntValueMetadataSuggestion)mds2).IntegerValue;

				if (functionSymbol.Equals("==") && val1 == val2)
				{
                    return true;					
                }
                else if (functionSymbol.Equals("!=") && val1 != val2)
                {
                    return true;					
                }
                else if (functionSymbol.Equals(">") && val1 > val2)
                {
                    return true;					
                }
                else if (functionSymbol.Equals("<") && val1 < val2)
                {
                    return true;					
                }
                else if (functionSymbol.Equals(">=") && val1 >= val2)
                {
                    return true;					
                }
                else if (functionSymbol.Equals("<=") && val1 <= val2)
                {
                    return true;					
                }
                else
                {
                    return false;
                }

            }

			if (mds1 is DoubleValueMetadataSuggestion)
			{
				// Doubles are compared exactly, so a value of 0.30000000000000004 does not equal a
				// literal "0.3", and NaN makes every operator false except !=.
				var val1 = ((DoubleValueMetadataSuggestion)mds1).DoubleValue;
				var val2 = ((DoubleValueMetadataSuggestion)mds2).DoubleValue;

				if (functionSymbol.Equals("==") && val1 == val2)
				{
                    return true;					
                }
                else if (functionSymbol.Equals("!=") && val1 != val2)
                {
                    return true;					
                }
                else if (functionSymbol.Equals(">") && val1 > val2)
                {
                    return true;					
                }
                else if (functionSymbol.Equals("<") && val1 < val2)
                {
                    return true;					
                }
                else if (functionSymbol.Equals(">=") && val1 >= val2)
                {
                    return true;					
                }
                else if (functionSymbol.Equals("<=") && val1 <= val2)
                {
                    return true;					
                }
                else
                {
                    return false;
                }
            }

            if (mds1 is VaultReferenceMetadataSuggestion)
			{
                VaultReferenceMetadataSuggestion val1 = (VaultReferenceMetadataSuggestion)mds1;
                VaultReferenceMetadataSuggestion val2 = (VaultReferenceMetadataSuggestion)mds2;

                // A reference without an ObjID returns false for both == and != before the
                // operator is looked at.
                if (val1.ObjId == null || val2.ObjId == null)
                {
                    return false;
                }

				// Only == and != are supported; any other operator returns false, as for text.
				var same = val1.ObjId.Type == val2.ObjId.Type && val1.ObjId.ID == val2.ObjId.ID;
				if (functionSymbol.Equals("==") && same)
				{
                    return true;
                }
                else if (functionSymbol.Equals("!=") && !same)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }

            // Reached only for a suggestion subclass not handled above; the operator never leads
            // here, because each typed branch returns false for operators it does not know.
            throw new MfObjectAnalyzerParserException($"Uknown variable type or unsupported infix Boolean function in expression.");
        }


		/// <summary>
		/// Computes every F call and splices its 1 or 0 into the string. Positions come from
		/// scanning EncodedExpression rather than the parameter, so this pass is only correct on
		/// the original text, which is how Evaluate calls it. The i-th F found is paired with
		/// FunctionTerms[i], so the two must agree in count and order. Arguments are passed in the
		/// order of the term's termReferences.
		/// </summary>
		internal string EvaluateAllPrefixFunctions(
			IContextualFunctionEvaluator evaluatorImpl, 
			string expWorkingString)
		{
            List<PrefixSymbol> tokens =
				GetPrefixSymbols(EncodedExpression, 'F');			

			for (int i=0; i<tokens.Count; i++ ) {
				var currentToken = tokens[i];
				var functionTerm = FunctionTerms[i];
				var functionName = functionTerm.Name;
				//
				var functionArgs = new List<LiteralSpecialOrMdsValue>();
                //
				for (int j=0; j<functionTerm.termReferences.Count; j++) {
					var termReference = functionTerm.termReferences[j];
					int elementIndex;
					try {
						// A reference is a kind letter followed by an index: "V2" means
						// VariableTerms[2] and "S0" means StringLiteralTerms[0]. A tail that is
						// not a number, such as "Vx", throws here.
						elementIndex = Convert.ToInt32(termReference.Substring(1));
					} catch (Exception) {
						throw new MfObjectAnalyzerParserException($"Unrecognized token {termReference}.");
					}
					if (termReference[0] == 'S') {
                        functionArgs.Add(new LiteralSpecialOrMdsValue(StringLiteralTerms[elementIndex].Value));
                        dashboardMessageData.AddMsg("\t\t\t\tStringValue = " + StringLiteralTerms[elementIndex].Value);
                    } else if (termReference[0] == 'V') {
						
                        string varName = VariableTerms[elementIndex].Name;

                        dashboardMessageData.AddMsg("\t\t\t\tVarName = " + VariableTerms[elementIndex].Name);

                        VariableValueAssignment vva =
						    VarValueAssignments.FindAssingmentByName(varName);
					    // A variable with no assignment at all is an error, unlike one whose
					    // assignment exists but holds no value.
					    if (vva == null)
						    throw new MfObjectAnalyzerParserException($"No value for token {termReference}.");
                        
                        // A variable that has an assignment but no value is passed as a
                        // contextual-variable argument holding its name; HasSomeValue reads it as
                        // no value, the other built-in functions reject it.
                        if(vva.ValueOrNull == null)
                            functionArgs.Add(new LiteralSpecialOrMdsValue(vva.Name, special: true));
                        else
                            functionArgs.Add(new LiteralSpecialOrMdsValue(vva.ValueOrNull));


                    } else {
						throw new MfObjectAnalyzerParserException($"Unknown function argument {termReference}.");
					}
				}

                dashboardMessageData.AddMsg("\t\t\t\t\tFunctionCall = " + functionName);

                // More arguments could be appended to the list if the 
                // function was dertermined to be non-Boolean.
                // For non-Boolean functions, MDS types are provided to identify the function type.
                currentToken.truthValue =
					EvaluateFunctionValue(functionName, functionArgs, evaluatorImpl);
			}

			// Replace the prefix symbols with resulting booleans.
			// This is done term on left to right term basis, which is
			// the main reason for the interesting loop.			
			if(tokens.Count > 0)
			{
				// This is the same single-pass splice as in the infix pass. Example: "F&&F" with
				// tokens of length 1 at 0 and 3 and values true and false becomes "1&&0", since
				// position 0 emits "1", the two "&" are copied, and position 3 emits "0" with an
				// empty tail.
				string workingStagingBuffer = "";
				int tokensIndex = 0;
				for (var i = 0; i < expWorkingString.Length; i++) 
				{
					var currentPrefixSymbol = tokens[tokensIndex];
					if(i >= currentPrefixSymbol.startIndex)
					{
						workingStagingBuffer +=
							currentPrefixSymbol.truthValue ? "1" : "0";
						tokensIndex++;
						if(tokensIndex >= tokens.Count)
						{
							// Add the rest of the unprocessed expression string.
							workingStagingBuffer +=
								expWorkingString.Substring(i+currentPrefixSymbol.length);
							break;
						}
						else
						{
							// Continue from the next termid, i.e. F.
							i += currentPrefixSymbol.length-1;
						}
					}
					else
					{
						workingStagingBuffer +=expWorkingString[i];
					}
				}
				expWorkingString = workingStagingBuffer;
			}

            return expWorkingString;
		}



        // Evaluate a function. A function could be
        // a Boolean function.
        // An old functionality for varList compatibility could be
        // supported in future. It requires cloning the current object, 
        // since this function has to access objVer.
        internal bool EvaluateFunctionValue(
            string functionName,
            List<LiteralSpecialOrMdsValue> arguments,
            IContextualFunctionEvaluator evaluatorImpl)
        {
            // "HasSomeValue"
            // Boolean function + mdsvalue type for the function.
            if (functionName.Equals(functionNameHasSomeValue))
            {
                // This hack is needed for the built-in functions which are
                // assumed to be known. Other than these functions should
                // be evaluated before the Boolean expression evaluation,
                // and corresponding terms must be created in the OaBoolExpParser
                // class.

                if(arguments.Count != 1)                    
                {
                    throw new MfObjectAnalyzerParserException($"Incorrect number of arguments for the function {functionName}. Expecting 1 argument.");
                }
                //
                LiteralSpecialOrMdsValue arg1 = arguments[0];

                // Only a literal is refused, so HasSomeValue("x") throws, while a variable
                // argument in either of its other forms goes on to the null test below.
                if (arg1.Type == OaBoolExpParser.LiteralSpecialOrMdsValueType.StringLiteral)
                {
                    throw new MfObjectAnalyzerParserException($"Wrong kind of argument for the function {functionName}. Expecting evaluated MetadataSuggestion type.");
                }

                // A variable without a value arrives as a contextual-variable argument, whose
                // suggestion is null.
                if(arg1.MetadataSuggestionValue != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // "Matches"
            // A special function assigned for the proof-of-concept tests
            if (functionName.Equals(functionNameMatches))
            {
                // This hack is needed for the built-in functions which are
                // assumed to be known. Other than these functions should
                // be evaluated before the Boolean expression evaluation,
                // and corresponding terms must be created in the OaBoolExpParser
                // class.

                if(arguments.Count < 2 || arguments.Count > 3)
                {
                    throw new MfObjectAnalyzerParserException($"Incorrect number of arguments for the function {functionName}. Expecting 2 or 3 arguments.");
                }
                //
                LiteralSpecialOrMdsValue arg1 = arguments[0];
                LiteralSpecialOrMdsValue arg2 = arguments[1];
                
                // The first argument must be a variable with a value and the second a string
                // literal holding the pattern. A variable without a value arrives as a contextual
                // variable and is rejected here.
                if (arg1.Type != OaBoolExpParser.LiteralSpecialOrMdsValueType.MetadataSuggestion ||
                    arg2.Type != OaBoolExpParser.LiteralSpecialOrMdsValueType.StringLiteral)
                {
                    throw new MfObjectAnalyzerParserException($"Wrong kinds of arguments for the function {functionName}. Expecting 2 or 3 strings.");
                }

                // Zero means no timeout. A third literal such as "500" limits matching to 500 ms,
                // and a negative number also ends up as no timeout in CustomRuleMatch.
                int timeout = 0;

                if(arguments.Count == 3)
                {
                    try{
                        timeout = Convert.ToInt32(arguments[2].StringLiteralValue, CultureInfo.InvariantCulture);
                    }catch(Exception){
                        throw new MfObjectAnalyzerParserException($"Bad timeout argument (the 3rd arg) for the function{functionName}. Expecting an positive integer.");
                    }
                }


                // Everything in this block is caught and rewrapped as the "Regular expression
                // error" exception, including the text-type check just below, an invalid pattern
                // and a RegexMatchTimeoutException. The inner message then appears only in the
                // technical detail.
                try {
                    //
                    // Second important type check
                    if (!(arg1.MetadataSuggestionValue is TextValueMetadataSuggestion))
                    {
                        throw new MfObjectAnalyzerParserException($"Wrong variable type for the function {functionName}. Expecting text value.");
                    }

                    var dataString = 
                        ((TextValueMetadataSuggestion)arg1.MetadataSuggestionValue).DisplayValue;
                    
					return CustomRuleMatch(arg2.StringLiteralValue, dataString, timeout);

                } catch (Exception ex) {
                    throw new MfObjectAnalyzerParserException(
                        $"Regular expression error for the function {functionName}. " +
                        $"Technical error: {ex.ToString()}");
                }
            }


            // "HasConfidenceGE"
            // Boolean function + mdsvalue args
            if (functionName.Equals(functionNameHasConfidenceGe))
            {
                // This hack is needed for the built-in functions which are
                // assumed to be known. Other than these functions should
                // be evaluated before the Boolean expression evaluation,
                // and corresponding terms must be created in the OaBoolExpParser
                // class.

                if (arguments.Count != 2)
                {
                    throw new MfObjectAnalyzerParserException($"Incorrect number of arguments for the function {functionName}. Expecting 2 arguments.");
                }
                //
                LiteralSpecialOrMdsValue arg1 = arguments[0];

                // Only a variable with a value is accepted first; its Confidence is the number
                // that gets tested.
                if (arg1.Type != OaBoolExpParser.LiteralSpecialOrMdsValueType.MetadataSuggestion)
                {
                    throw new MfObjectAnalyzerParserException($"Wrong kind of first argument for the function {functionName}. Expecting evaluated MetadataSuggestion type.");
                }

                var confidence = 0.0;
                // If string literal is given as the second argument.
                if (arguments[1].Type == OaBoolExpParser.LiteralSpecialOrMdsValueType.StringLiteral)
                {
                    try {
                        confidence = Convert.ToDouble(arguments[1].StringLiteralValue, CultureInfo.InvariantCulture);
                        // This range exception is caught by the catch below, so an out-of-range
                        // literal such as "1.5" is reported with the generic "Expecting a double"
                        // message.
                        if(confidence < 0.0 || confidence > 1.0)
                        {
                            throw new MfObjectAnalyzerParserException(
                                $"Bad literal confidence value (the 2rd arg) for the function{functionName}. " +
                                "Expecting a double in range [0,1].");
                        }
                    }catch(Exception){
                        throw new MfObjectAnalyzerParserException(
                            $"Bad literal confidence argument (the 2rd arg) for the function{functionName}. " +
                            $"Expecting a double.");
                    }
                        

                }
                // Metadatasuggestion values are given as the second argument.
                else if (arguments[1].Type == OaBoolExpParser.LiteralSpecialOrMdsValueType.MetadataSuggestion )
                {
                    // When the second argument is a variable, its confidence is the threshold:
                    // HasConfidenceGE(V0, V1) is true when V0's confidence is at least V1's.
                    confidence = arguments[1].MetadataSuggestionValue.Confidence;
                }
                else
                {
                    throw new MfObjectAnalyzerParserException(
                        $"Wrong kind of reference argument (the 2rd arg) for the " +
                        $"function{functionName}. Expecting evaluated MetadataSuggestion value.");
                }


                // Example: a confidence of 0.8 against the literal "0.75" gives true, and equal
                // values also give true because the test is >=.
                if (arg1.MetadataSuggestionValue.Confidence >= confidence )
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }


			// All other functions, evaluate with the implementation provided by the caller.
			return evaluatorImpl.EvaluateFunction(functionName, arguments);
		}

		/// <summary>
		/// Removes the pattern's escaping and compiles it with Singleline, so . also matches
		/// newlines. It returns true if the pattern matches anywhere in the data: matching is not
		/// anchored, so the pattern "ab" matches "xaby". A new Regex is built on every call.
		/// </summary>
		internal bool CustomRuleMatch(string pattern, string data, int timeoutInMs)
		{
			// No timeout is converted using zero.
			var timeout = 
				timeoutInMs > 0
					? TimeSpan.FromMilliseconds(timeoutInMs)
					: Regex.InfiniteMatchTimeout;

			Regex rx = new Regex(OaParserHelper.UnescapeSpecialChars(pattern),
				RegexOptions.Singleline, matchTimeout: timeout);
			if(rx.Matches(data).Count  > 0)
				return true;

			return false;
		}
	}
}
