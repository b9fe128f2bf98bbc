/*
 * Maps translation nodes between DTO and model in both directions, and only the culture needs a
 * converter, turning the stored CultureId into a culture view and back.
 */
using AutoMapper;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal class TranslationNodeProfile : Profile
    {
        public TranslationNodeProfile()
        {
            CreateMap<TranslationNodeDto, TranslationNode>()
                .ForMember(dest => dest.Culture, opt => opt.ConvertUsing<IdToCultureConverter, int>(src => src.CultureId));

            // A null Culture is stored as CultureId -1.
            CreateMap<TranslationNode, TranslationNodeDto>()
                .ForMember(dest => dest.CultureId, opt => opt.ConvertUsing<CultureToIdConverter, CultureInfoView>(src => src.Culture));

        }
    }
}
