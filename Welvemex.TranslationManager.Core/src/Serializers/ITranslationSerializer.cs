/*
 * Converts a translation job into a TFormat document for one source and target culture pair, and
 * back again. Deserialize receives the existing job together with the source, and both directions
 * report their outcome through an Umbraco Attempt.
 */
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core.Serializers
{
    public interface ITranslationSerializer<TFormat>
    {
        string Name { get; }
        string Format { get; }

        Attempt<TFormat> Serialize(TranslationJob job, string sourceCulture, string targetCulture, TranslationSerializerOptions options);
        Attempt<TranslationJob> Deserialize(TFormat source, TranslationJob job, TranslationSerializerOptions options);

    }
}
