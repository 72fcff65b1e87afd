/*
 * Enums that tell what a term or variable refers to; contextual-function variables carry no
 * values.
 */
namespace OaBoolExpParser
{
    public enum LiteralSpecialOrMdsValueType
    {
        StringLiteral = 0,
        ContextualVariable = 1,
        MetadataSuggestion = 2,
    }

    public enum VariableType
    {
        RegularValueRefVariable = 0,
        ContextualFunctionRefVariable = 1,
    }
}
