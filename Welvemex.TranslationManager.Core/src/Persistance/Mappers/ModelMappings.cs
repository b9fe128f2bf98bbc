/*
 * Configures AutoMapper's static mappings between the persistence DTOs and the domain models for
 * translation sets, jobs, properties and nodes, in both directions. Columns that hold JSON text,
 * such as set sites and property source and target values, go through the generic JSON resolvers.
 * Culture name columns become CultureInfoView objects and turn back into names on the way out.
 * Initialize must run before any of these types are mapped, because Mapper.Map depends on the maps
 * it registers. Further resolvers here turn node ids into names and convert site lists to and from
 * JSON.
 */
using System.Collections.Generic;
using AutoMapper;
using Umbraco.Core.Models;
using Umbraco.Core.Models.EntityBase;
using Umbraco.Core.Persistence.Mappers;
using Umbraco.Core.Services;
using Umbraco.Core.Logging;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;
using umbraco;
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Persistance.Mappers
{
    internal class ModelMappings
    {
        private readonly ILogger _logger;
        private readonly IContentService _contentService;

        internal ModelMappings(IContentService contentService, ILogger logger)
        {
            _contentService = contentService;
            _logger = logger;
        }

        internal void Initialize()
        {
            // Sites is stored as JSON text, and a malformed or null string maps to a null Sites
            // instead of throwing.
            Mapper.CreateMap<TranslationSetDto, TranslationSet>()
                .ForMember(dest => dest.Sites, opt =>
                {
                    opt.ResolveUsing<StringToJsonResolver<IEnumerable<TranslationSetSite>>>().FromMember(src => src.Sites);
                })
                .ForMember(dest => dest.Culture, opt => {
                    opt.ResolveUsing<NameToCultureResolver>().FromMember(src => src.CultureName);
                });

            // In the reverse direction, a null Sites is written as the JSON text "null", which
            // reads back as null through the resolver above.
            Mapper.CreateMap<TranslationSet, TranslationSetDto>()
                .ForMember(dest => dest.Sites, opt =>
                {
                    opt.ResolveUsing<JsonToStringResolver<IEnumerable<TranslationSetSite>>>().FromMember(src => src.Sites);
                })
                .ForMember(dest => dest.CultureName, opt =>
                {
                    opt.ResolveUsing<CultureToNameResolver>().FromMember(src => src.Culture);
                });

            // TranslationJob (biderectional)
            Mapper.CreateMap<TranslationJobDto, TranslationJob>()
                .ForMember(dest => dest.SourceCulture, opt =>
                {
                    opt.ResolveUsing<NameToCultureResolver>().FromMember(src => src.SourceCultureName);
                }).ForMember(dest => dest.TargetCulture, opt =>
                {
                    opt.ResolveUsing<NameToCultureResolver>().FromMember(src => src.TargetCultureName);
                });

            Mapper.CreateMap<TranslationJob, TranslationJobDto>()
                .ForMember(dest => dest.SourceCultureName, opt =>
                {
                    opt.ResolveUsing<CultureToNameResolver>().FromMember(src => src.SourceCulture);
                }).ForMember(dest => dest.TargetCultureName, opt =>
                {
                    opt.ResolveUsing<CultureToNameResolver>().FromMember(src => src.TargetCulture);
                });

            // property mapper
            Mapper.CreateMap<TranslationPropertyDto, TranslationProperty>()
                .ForMember(dest => dest.Source, opt =>
                {
                    // Source and Target each hold one serialized TranslationValue, and the same
                    // JSON rules apply as for set sites.
                    opt.ResolveUsing<StringToJsonResolver<TranslationValue>>().FromMember(src => src.Source);
                }).ForMember(dest => dest.Target, opt =>
                {
                    opt.ResolveUsing<StringToJsonResolver<TranslationValue>>().FromMember(src => src.Target);
                });

            Mapper.CreateMap<TranslationProperty, TranslationPropertyDto>()
                .ForMember(dest => dest.Source, opt =>
                {
                    opt.ResolveUsing<JsonToStringResolver<TranslationValue>>().FromMember(src => src.Source);
                }).ForMember(dest => dest.Target, opt =>
                {
                    opt.ResolveUsing<JsonToStringResolver<TranslationValue>>().FromMember(src => src.Target);
                });

            // convert to culture
            Mapper.CreateMap<TranslationNodeDto, TranslationNode>()
                .ForMember(dest => dest.Culture, opt => {
                    // Only the culture needs a custom resolver; the other members map by matching
                    // names.
                    opt.ResolveUsing<NameToCultureResolver>().FromMember(src => src.CultureName);
                });

            Mapper.CreateMap<TranslationNode, TranslationNodeDto>()
                .ForMember(dest => dest.CultureName, opt => {
                    opt.ResolveUsing<CultureToNameResolver>().FromMember(src => src.Culture);
                });
        }
    }

    /// <summary>
    /// Turns a content id into that node's name, falling back to the id as text when no content is
    /// found, so 1234 becomes "1234". The public Resolve hides the base member and does the same
    /// lookup.
    /// </summary>
    internal class NodeNameResolver : ValueResolver<int, string>
    {
        private IContentService _contentService;

        public NodeNameResolver(IContentService contentService)
        {
            _contentService = contentService;
        }

        protected override string ResolveCore(int source)
        {
            var node = _contentService.GetById(source);
            if (node != null)
                return node.Name;
            else
                return source.ToString();
        }

        public new string Resolve(int source, ResolutionContext context)
        {
            var node = _contentService.GetById(source);
            if (node != null)
                return node.Name;
            else
                return source.ToString();
        }
    }

    /// <summary>
    /// Parses a JSON array of sites, but unlike StringToJsonResolver it lets a parse error
    /// propagate.
    /// </summary>
    internal class SiteListResolver : ValueResolver<string, IEnumerable<TranslationSetSite>>
    {
        protected override IEnumerable<TranslationSetSite> ResolveCore(string source)
        {
            return JsonConvert.DeserializeObject<IEnumerable<TranslationSetSite>>(source);
        }

        public new IEnumerable<TranslationSetSite> Resolve(string source, ResolutionContext context)
        {
            return JsonConvert.DeserializeObject<IEnumerable<TranslationSetSite>>(source);
        }
    }

    /// <summary>
    /// Serializes the site list back to JSON text, the counterpart of SiteListResolver.
    /// </summary>
    internal class SitesToStringResolver : ValueResolver<IEnumerable<TranslationSetSite>, string>
    {
        protected override string ResolveCore(IEnumerable<TranslationSetSite> source)
        {
            return JsonConvert.SerializeObject(source);
        }

        public new string Resolve(IEnumerable<TranslationSetSite> source, ResolutionContext context)
        {
            return JsonConvert.SerializeObject(source);
        }
    }

    /// <summary>
    /// A null culture yields an empty string, so a DTO always gets a non-null name from this
    /// resolver.
    /// </summary>
    internal class CultureToNameResolver : ValueResolver<CultureInfoView, string>
    {
        protected override string ResolveCore(CultureInfoView source)
        {
            if (source == null)
                return string.Empty;

            return source.Name;
        }

        protected new string Resolve(CultureInfoView source, ResolutionContext context)
        {
            if (source == null)
                return string.Empty;

            return source.Name;
        }
    }

    /// <summary>
    /// Has three outcomes. A known name such as "fr-FR" gives its CultureInfoView, and a name that
    /// GetCultureInfo rejects gives a view whose DisplayName is "Unknown (name)". A null, empty or
    /// whitespace name gives "Orphaned". The fallback views have only DisplayName set.
    /// </summary>
    internal class NameToCultureResolver : ValueResolver<string, CultureInfoView>
    {
        protected override CultureInfoView ResolveCore(string source)
        {
            if (!string.IsNullOrWhiteSpace(source))
            {
                try {
                    var culture = System.Globalization.CultureInfo.GetCultureInfo(source);
                    if (culture != null)
                        return culture.ToCultureInfoView();

                }
                catch {
                    return new CultureInfoView() { DisplayName = "Unknown (" + source + ")" };           
                }
            }

            return new CultureInfoView() { DisplayName = "Orphaned" };
        }
    }

    /// <summary>
    /// Deserializes JSON text into TObject. Any failure, including a null string, returns
    /// default(TObject), which is null for reference types, so bad stored data never stops a
    /// mapping.
    /// </summary>
    internal class StringToJsonResolver<TObject> : ValueResolver<string, TObject>
    {
        protected override TObject ResolveCore(string source)
        {
            try
            {
                return JsonConvert.DeserializeObject<TObject>(source);
            }
            catch
            {

                return default(TObject);
            }
        }

        public new TObject Resolve(string source, ResolutionContext context)
        {
            try
            {
                return JsonConvert.DeserializeObject<TObject>(source);
            }
            catch
            {

                return default(TObject);
            }
        }
    }

    /// <summary>
    /// Serializes with Json.NET defaults, so a null value becomes the four-character text "null".
    /// </summary>
    internal class JsonToStringResolver<TObject> : ValueResolver<TObject, string>
    {
        protected override string ResolveCore(TObject source)
        {
            return JsonConvert.SerializeObject(source);
        }

        public new string Resolve(TObject source, ResolutionContext context)
        {
            return JsonConvert.SerializeObject(source);
        }
    }
}
