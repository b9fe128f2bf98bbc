/*
 * Maps translation properties between DTO and model, where Source and Target are JSON text in the
 * DTO and TranslationValue objects in the model.
 */
using AutoMapper;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal class TranslationPropertyProfile : Profile
    {
        public TranslationPropertyProfile()
        {
            // On reading, ToJsonValueConverter deserializes the Source and Target strings into
            // TranslationValue objects.
            CreateMap<TranslationPropertyDto, TranslationProperty>()
                .ForMember(dest => dest.Source, opt => opt.ConvertUsing(new ToJsonValueConverter<TranslationValue>()))
                .ForMember(dest => dest.Target, opt => opt.ConvertUsing(new ToJsonValueConverter<TranslationValue>()));

            // On saving, FromJsonValueConverter serializes them back to JSON text.
            CreateMap<TranslationProperty, TranslationPropertyDto>()
                .ForMember(dest => dest.Source, opt => opt.ConvertUsing(new FromJsonValueConverter<TranslationValue>()))
                .ForMember(dest => dest.Target, opt => opt.ConvertUsing(new FromJsonValueConverter<TranslationValue>()));


        }
    }
}
