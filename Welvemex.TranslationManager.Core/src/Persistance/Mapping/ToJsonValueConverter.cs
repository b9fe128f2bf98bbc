/*
 * Deserializes a JSON string into a TObject with Newtonsoft.Json, the reverse of
 * FromJsonValueConverter, for reading stored values back.
 */
using System;
using AutoMapper;
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal class ToJsonValueConverter<TObject> : IValueConverter<string, TObject>
    {
        public TObject Convert(string source, ResolutionContext context)
        {
            return JsonConvert.DeserializeObject<TObject>(source);
        }
    }
}
