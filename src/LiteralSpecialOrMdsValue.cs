/*
 * Holds one function argument in one of three forms, recorded in Type: a string literal in
 * StringLiteralValue, a variable without a value by name in ContextualVariableName, or a
 * variable's value in MetadataSuggestionValue. Each constructor sets one of these properties and
 * Type.
 */
using MFiles.AIVaultAppFramework.Models;
using MFiles.Extensibility.Framework.IntelligenceServices;
using MFiles.Extensibility.IntelligenceServices;

namespace MfOaBoolExpParser
{
    public class LiteralSpecialOrMdsValue
    {
        // If StringLiteral it is the string value.
        public string StringLiteralValue {get; set;}
        
        // If contextual variable, it is the variable name.
        public string ContextualVariableName {get; set;}

        // If mdsValues
        public MetadataSuggestion MetadataSuggestionValue {get; set;}

        // Type
        public OaBoolExpParser.LiteralSpecialOrMdsValueType Type {get; set;}

        // C'tor
        public LiteralSpecialOrMdsValue(string value, bool special = false)
        {
            // Special literal
            if (special == true)
            {               
                // The special flag selects the contextual-variable form, so the same string
                // constructor serves literals and valueless variables.
                ContextualVariableName = value;
                Type = OaBoolExpParser.LiteralSpecialOrMdsValueType.ContextualVariable;
            }
            // Normal string literal
            else
            {                
                StringLiteralValue = value;
                Type = OaBoolExpParser.LiteralSpecialOrMdsValueType.StringLiteral;
            }
        }

        // C'tor
        public LiteralSpecialOrMdsValue(MetadataSuggestion value)
        {
            MetadataSuggestionValue = value;
            Type = OaBoolExpParser.LiteralSpecialOrMdsValueType.MetadataSuggestion;
        }

    }
}
