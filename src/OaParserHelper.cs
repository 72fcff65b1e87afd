/*
 * Converts text to and from a form in which each backslash is doubled and each double quote gets a
 * preceding backslash, using one table for both directions. Null, empty or whitespace-only input
 * is returned unchanged.
 */
using System;
using System.Collections.Generic;

namespace MfOaBoolExpParser
{
	public static class OaParserHelper
	{
		static readonly Dictionary<string, string> EscapeTable = new Dictionary<string, string>
			{
				{ @"\", @"\\" },
				{ @"""", @"\""" }
			};

		public static string EscapeSpecialChars(string unescapedString)
		{
			if (string.IsNullOrWhiteSpace(unescapedString))
				return unescapedString;

			var retVal = unescapedString;
			foreach (var entry in EscapeTable)
				retVal = retVal.Replace(entry.Key, entry.Value);

			return retVal;
		}

		public static string UnescapeSpecialChars(string escapedString)
		{
			if (string.IsNullOrWhiteSpace(escapedString))
				return escapedString;

			var retVal = escapedString;
			foreach (var entry in EscapeTable)
				retVal = retVal.Replace(entry.Value, entry.Key);

			return retVal;
		}
	}
}
