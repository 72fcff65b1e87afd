using System;

using MFilesAPI;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration;
using MFiles.Extensibility;

namespace MfOaBoolExpParser
{
	/// <summary>
	/// A binary comparison found in the encoded expression. It spans characters [startIndex,
	/// startIndex+length) and is replaced by its truth digit.
	/// </summary>
	class InfixFunctionSymbol
	{
		public int startIndex = 0;
		public int length = 0;
		public string functionSymbol;
		// This is V or S + index.
		public string object1;
		// Same as object1.
		public string object2;
		// Index in the term list, doesn't apply to logicalconnectivesymbols.
		public int object1Id;
		// Index in the term list, doesn't apply to logicalconnectivesymbols.
		public int object2Id;
		// Value of first expression S etc.
		public bool truthValue;

		/// <summary>
		/// Both operands are stored twice: object1/object2 keep the kind letter, and the index
		/// arguments give the position within the matching term list.
		/// </summary>
		public InfixFunctionSymbol(
			int startIndex,
			int length,
			string functionSymbol,
			string object1,
			string object2,
			int object1Index,
			int object2Index)
		{
			this.startIndex = startIndex;
			this.length = length;
			this.functionSymbol = functionSymbol;
			this.object1 = object1;
			this.object2 = object2;
			this.object1Id = object1Index;
			this.object2Id = object2Index;
		}
	}
}
