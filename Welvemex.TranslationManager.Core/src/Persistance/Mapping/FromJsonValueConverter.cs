/*
 * Serializes a TObject value to a JSON string with Newtonsoft.Json so it can be stored in a single
 * text column.
 */
using System;
using AutoMapper;
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal class FromJsonValueConverter<TObject> : IValueConverter<TObject, string>
    {
        public string Convert(TObject source, ResolutionContext context)
        {
            return JsonConvert.SerializeObject(source);
        }
    }
}
