/*
 * Defines the contract for reading and writing an XLIFF document of type TFormat, either through
 * streams or through file paths.
 */
using System.IO;

namespace Welvemex.TranslationManager.Core.Xliff
{
	public interface IXliffIOHelper<TFormat>
	{
		TFormat ReadFromStream(Stream stream);
		void WriteToStream(Stream stream, TFormat xliff);

		TFormat LoadFromFile(string filePath);
		void SaveToFile(TFormat xliff, string filePath, bool overwrite);
	}
}
