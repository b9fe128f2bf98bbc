/*
 * Maps translation sets between DTO and model, storing the list of sites as JSON text and the
 * culture as its LCID, and restoring both on the way back.
 */
using System.Collections.Generic;
using AutoMapper;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal class TranslationSetProfile : Profile
    {
        public TranslationSetProfile()
        {
            // The Sites JSON is deserialized into a List<TranslationSetSite>, and a culture id of
            // zero or below gives an empty culture view.
            CreateMap<TranslationSetDto, TranslationSet>()
               .ForMember(dest => dest.Sites, opt => opt.ConvertUsing(new ToJsonValueConverter<List<TranslationSetSite>>())) 
               .ForMember(dest => dest.Culture, opt => opt.ConvertUsing<IdToCultureConverter, int>(src => src.CultureId));
                

            CreateMap<TranslationSet, TranslationSetDto>()
                .ForMember(dest => dest.Sites, opt => opt.ConvertUsing(
                    new FromJsonValueConverter<List<TranslationSetSite>>()))
                .ForMember(dest => dest.CultureId, opt => opt.ConvertUsing<CultureToIdConverter, CultureInfoView>(src => src.Culture));

        }
    }
}
