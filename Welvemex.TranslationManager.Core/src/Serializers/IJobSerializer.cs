/*
 * Defines the contract for converting translation jobs to and from a serialized format TFormat.
 * Each implementation is identified by a name and a format string.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Providers;

namespace Welvemex.TranslationManager.Core.Serializers
{
	public interface IJobSerializer<TFormat>
	{
		string Name { get; }
		string Format { get; }

		/// <summary>
		/// The result comes wrapped in a TranslationAttempt of the format rather than as the bare
		/// value.
		/// </summary>
		TranslationAttempt<TFormat> Serialize(TranslationJob job, string sourceLang, string targetLang, bool splitHtml);
		TranslationAttempt<TranslationJob> Deserialize(TFormat source, TranslationJob job, bool valuesInSource, bool matchLanguages);
	}
}
