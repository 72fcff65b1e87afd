/*
 * A callback the caller supplies to decide a named function's truth from its argument values.
 */
using OaBoolExpParser;
using System;
using System.Collections.Generic;

namespace MfOaBoolExpParser
{
    public interface IContextualFunctionEvaluator {
        Boolean EvaluateFunction(String functionName, List<LiteralSpecialOrMdsValue> arguments);
    }
}
