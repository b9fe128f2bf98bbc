/*
 * AutoMapper profile that maps translation jobs between the persisted DTO and the model in both
 * directions, converting the source and target cultures to and from their ids.
 */
using AutoMapper;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal class TranslationJobProfile : Profile
    {
        public TranslationJobProfile()
        {
            // On reading, a stored id of zero or below, including -1, becomes an empty culture
            // view instead of failing.
            CreateMap<TranslationJobDto, TranslationJob>()
                .ForMember(dest => dest.SourceCulture, opt => opt.ConvertUsing<IdToCultureConverter, int>(src => src.SourceCultureId))
                .ForMember(dest => dest.TargetCulture, opt => opt.ConvertUsing<IdToCultureConverter, int>(src => src.TargetCultureId));

            // On writing, a null culture is stored as -1.
            CreateMap<TranslationJob, TranslationJobDto>()
                .ForMember(dest => dest.SourceCultureId, opt => opt.ConvertUsing<CultureToIdConverter, CultureInfoView>(src => src.SourceCulture))
                .ForMember(dest => dest.TargetCultureId, opt => opt.ConvertUsing<CultureToIdConverter, CultureInfoView>(src => src.TargetCulture));

        }
    }
}
