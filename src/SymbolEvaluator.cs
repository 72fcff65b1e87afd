/*
 * Base for evaluators that work on one combination row of variable values and the encoded
 * expression produced by Parser. It holds the dashboard log, the row and the expression, and
 * provides two scanners over the encoded string. One finds every token made of a given letter
 * followed by digits; the other finds comparisons between two V or S tokens and records the
 * numbers of both operands. Both scanners report start positions and lengths within the string.
 */
using System;
using System.Collections.Generic;
using MFiles.AIVaultAppFramework.Models;
using MFiles.Extensibility;
using MFiles.Extensibility.IntelligenceServices;

namespace MfOaBoolExpParser
{
    internal abstract class SymbolEvaluator {
        internal LoggableDashboardMessageData dashboardMessageData;

        public VariableValueList VarValueAssignments {
            get; set;
        }
        public string EncodedExpression {
            get; set;
        }

        public SymbolEvaluator(LoggableDashboardMessageData dashboardMessageData, VariableValueList varValues, string encodedExpression) {
            this.dashboardMessageData = dashboardMessageData;
            VarValueAssignments     = varValues;
            EncodedExpression       = encodedExpression;
        }

        /// <summary>
        /// Records each occurrence of tokenLetter together with the digits after it, as start
        /// index, length and text. Example: in V0==S12 with letter S, the S at 4 is followed by 1
        /// and 2, so j stops at 7 and the symbol is S12 at 4, length 3. Any occurrence of the
        /// letter counts, even with no digits after it (length 1).
        /// </summary>
        internal List<PrefixSymbol> GetPrefixSymbols(string exp, char tokenLetter) {
            List<PrefixSymbol> prefixSymbols = new List<PrefixSymbol>();

            for (int i = 0; i < exp.Length; ++i) {
                if (exp[i] == tokenLetter) {
                    int d = i;
                    ++i;
                    int j = i;
                    for (; j < exp.Length; ++j) {
                        if (!char.IsDigit(exp[j])) {
                            break;
                        }
                    }
                    // Here i is one past the letter, so i - 1 equals d and l is j - d: the letter
                    // plus its digits.
                    int l = j - (i - 1);
                    prefixSymbols.Add(new PrefixSymbol(d, l, exp.Substring(d, l)));
                }
            }
            return prefixSymbols;
        }

        /// <summary>
        /// Finds each comparison between two V or S tokens. Two-character operators are tried
        /// first, so &lt;= is never taken as &lt;. Each symbol records the left operand's start,
        /// the total length, the operator, both operand texts, and the numbers after their letters,
        /// which index the parser's term lists. Example: V0==S12 gives a symbol at 0 of length 7
        /// with numbers 0 and 12.
        /// </summary>
        internal List<InfixFunctionSymbol> GetInfixSymbols(string exp) {
            string[] twoCharOps = new string[] { "==", "!=", "<=", ">=" };
            string[] oneCharOps = new string[] { "<", ">" };
            List<InfixFunctionSymbol> infixSymbols = new List<InfixFunctionSymbol>();

            for (int i = 0; i < exp.Length; ++i) {
                foreach (String op in twoCharOps) {
                    if (i + 1 < exp.Length && exp[i] == op[0] && exp[i + 1] == op[1]) {
                        String leftTerm = GetObjectFromLeft(exp, i);
                        String rightTerm = GetObjectFromRight(exp, i+1);
                        int l1, l2;
                        try {
                            // The substrings skip each operand's letter; a remainder that is not a
                            // number throws and is rewrapped as a parser exception.
                            l1 = Convert.ToInt32(exp.Substring(i - leftTerm.Length + 1, leftTerm.Length - 1));
                            l2 = Convert.ToInt32(exp.Substring(i + op.Length + 1, rightTerm.Length - 1));
                        } catch (Exception exc) {
                            throw new MfObjectAnalyzerParserException("Bad infix operation. Technical error: " + exc.ToString());
                        }
                        dashboardMessageData.AddMsg("\t\t\tObjects [" + l1.ToString() + "] [" + op + "] [" + l2.ToString() + "]");
                        infixSymbols.Add(new InfixFunctionSymbol(i - leftTerm.Length, leftTerm.Length + op.Length + rightTerm.Length, op, leftTerm, rightTerm, l1, l2));
                        // Jumps past the right operand so its characters are not scanned again.
                        i += op.Length + rightTerm.Length;
                        break;
                    }
                }
                foreach (String op in oneCharOps) {
                    if (i + 1 < exp.Length && exp[i] == op[0]) {
                        String leftTerm = GetObjectFromLeft(exp, i);
                        // For a one-character operator the operator itself sits at i, so the right
                        // operand is read from i + 1.
                        String rightTerm = GetObjectFromRight(exp, i);
                        int l1, l2;
                        try {
                            l1 = Convert.ToInt32(exp.Substring(i - leftTerm.Length + 1, leftTerm.Length - 1));
                            l2 = Convert.ToInt32(exp.Substring(i + op.Length + 1, rightTerm.Length - 1));
                        } catch (Exception exc) {
                            throw new MfObjectAnalyzerParserException("Bad infix operation. Technical error: " + exc.ToString());
                        }
                        dashboardMessageData.AddMsg("\t\t\tObjects [" + l1.ToString() + "] [" + op + "] [" + l2.ToString() + "]");
                        infixSymbols.Add(new InfixFunctionSymbol(i - leftTerm.Length, leftTerm.Length + op.Length + rightTerm.Length, op, leftTerm, rightTerm, l1, l2));
                        i += op.Length + rightTerm.Length;
                        break;
                    }
                }
            }
            return infixSymbols;
        }

        /// <summary>
        /// Walks left over digits from just before i to the nearest V or S and returns that token;
        /// any other character reached first, such as F or a bracket, throws. Example: in V0==S12
        /// with i at 2 it returns V0.
        /// </summary>
        private String GetObjectFromLeft(String exp, int i) {
            int lastCorrectPos;
            for (lastCorrectPos = i-1; lastCorrectPos >= 0; --lastCorrectPos) {
                if (!char.IsDigit(exp[lastCorrectPos])) {
                    if (exp[lastCorrectPos] == 'V' || exp[lastCorrectPos] == 'S') break;

                    throw new MfObjectAnalyzerParserException("Bad term before infix function. Was expecting variable or string literal.");
                }
            }
            return exp.Substring(lastCorrectPos, i - lastCorrectPos);
        }
        private String GetObjectFromRight(String exp, int i) {
            // A sentinel E is appended so the look at i + 1 stays in range when an operator ends
            // the string; E is neither V nor S, so that case throws.
            String expE = exp + "E";
            // The right operand must start directly after the operator with V or S, so F tokens
            // and brackets are rejected here too.
            if (expE[i+1] != 'V' && expE[i+1] != 'S') {
                throw new MfObjectAnalyzerParserException("Bad term after infix function. Was expecting variable or string literal.");
            }
            int j;
            for (j = i+2; j < exp.Length; ++j) {
                if (!char.IsDigit(expE[j])) {
                    break;
                }
            }
            return exp.Substring(i+1, j-i-1);
        }

    }


}
