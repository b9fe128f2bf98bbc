/*
 * Reads and writes a TFormat document either through a caller-supplied Stream or through a file
 * path, and SaveToFile takes an explicit overwrite flag.
 */
using System.IO;

namespace Welvemex.TranslationManager.Core.Serializers
{
    public interface ITranslationLoader<TFormat>
    {
        string Name { get;  }
        string Format { get;  }

        TFormat ReadFromStream(Stream stream);
        void WriteToStream(Stream stream, TFormat document);

        TFormat LoadFromFile(string path);
        void SaveToFile(TFormat document, string path, bool overwrite);
    }
}
