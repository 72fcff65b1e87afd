/*
 * Records one prefix function occurrence in the encoded expression: where it starts, how many
 * characters it spans, and the truth value that later replaces that span.
 */
using MFilesAPI;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration;
using MFiles.Extensibility;

namespace MfOaBoolExpParser
{
	class PrefixSymbol
	{
		public int startIndex = 0;
		public int length = 0;
		public string token;
		// Value of expression F.
		public bool truthValue;

		public PrefixSymbol(
			int startIndex,
			int length,
			string token)
		{
			this.startIndex = startIndex;
			this.length = length;
			this.token = token;
		}
	}
}
