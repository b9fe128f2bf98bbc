// Stand-in for the Umbraco 8 host's models (Umbraco.Core.Models, .Entities, .Membership): content
// with culture variants, property values, versions, dirty tracking and Udis; content types, data types,
// languages, domains, dictionary items, relations, users and user groups.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Umbraco.Core.Models.Entities
{
    /// <summary>
    /// Imitates Umbraco's content, content type, data type, language, domain, dictionary, relation
    /// and user models as plain in-memory objects. Dirty tracking in this stub covers only
    /// properties written through Set or OnChanged.
    /// </summary>
    public interface IEntity
    {
        int Id { get; set; }
        Guid Key { get; set; }
        bool HasIdentity { get; }
    }

    public interface IUmbracoEntity : IEntity
    {
        string Name { get; set; }
        int ParentId { get; set; }
        string Path { get; set; }
        int Level { get; set; }
        int SortOrder { get; set; }
        bool Trashed { get; }
    }

    public interface IEntitySlim : IUmbracoEntity
    {
        bool HasChildren { get; }
    }

    /// <summary>Tracks which properties changed, and which had changed at the last reset.</summary>
    public abstract class EntityBase : IEntity
    {
        private HashSet<string> dirty = new HashSet<string>();
        private HashSet<string> wereDirty = new HashSet<string>();
        private int id;
        private Guid key;
        private DateTime updateDate = DateTime.Now;

        public int Id { get => id; set => Set(ref id, value, nameof(Id)); }
        public Guid Key { get => key; set => Set(ref key, value, nameof(Key)); }
        public bool HasIdentity => id != 0;
        public DateTime UpdateDate { get => updateDate; set => Set(ref updateDate, value, nameof(UpdateDate)); }

        protected void OnChanged(string propertyName) => dirty.Add(propertyName);

        /// <summary>Sets the field, marking the property dirty when the value changes.</summary>
        protected void Set<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value)) return;
            field = value;
            OnChanged(propertyName);
        }

        public bool IsDirty() => dirty.Count > 0;
        public bool IsPropertyDirty(string propertyName) => dirty.Contains(propertyName);
        public IEnumerable<string> GetDirtyProperties() => dirty.ToList();
        public bool WasDirty() => wereDirty.Count > 0;
        public bool WasPropertyDirty(string propertyName) => wereDirty.Contains(propertyName);
        public IEnumerable<string> GetWereDirtyProperties() => wereDirty.ToList();

        /// <summary>A copy made by MemberwiseClone tracks its own changes.</summary>
        protected void CopyTracking()
        {
            dirty = new HashSet<string>(dirty);
            wereDirty = new HashSet<string>(wereDirty);
        }

        public void ResetDirtyProperties(bool rememberDirty = true)
        {
            wereDirty = rememberDirty ? new HashSet<string>(dirty) : new HashSet<string>();
            dirty.Clear();
        }
    }

    public class EntitySlim : IEntitySlim
    {
        public int Id { get; set; }
        public Guid Key { get; set; }
        public bool HasIdentity => Id != 0;
        public string Name { get; set; }
        public int ParentId { get; set; }
        public string Path { get; set; }
        public int Level { get; set; }
        public int SortOrder { get; set; }
        public bool Trashed { get; set; }
        public bool HasChildren { get; set; }
    }

    public class TreeEntityPath
    {
        public int Id { get; set; }
        public string Path { get; set; }
    }
}

namespace Umbraco.Core.Models
{
    using Umbraco.Core.Models.Entities;

    [Flags]
    public enum ContentVariation { Nothing = 0, Culture = 1, Segment = 2, CultureAndSegment = 3 }

    public enum UmbracoObjectTypes { Unknown, Document, Media, DocumentType, DataType, Member }

    public static class ContentVariationExtensions
    {
        public static bool VariesByCulture(this ContentVariation variation) => (variation & ContentVariation.Culture) != 0;
        public static bool VariesByCulture(this IContentTypeBase contentType) => contentType.Variations.VariesByCulture();
        public static bool VariesByCulture(this PropertyType propertyType) => propertyType.Variations.VariesByCulture();
        public static bool VariesByCulture(this ISimpleContentType contentType) => contentType.Variations.VariesByCulture();

        /// <summary>Whether a value may be set for the culture: a culture only where the type varies by culture.</summary>
        public static bool SupportsVariation(this PropertyType propertyType, string culture, string segment, bool wildcards = false)
        {
            if (wildcards && culture == "*") return true;
            // This stub ignores the segment and checks only the culture. Umbraco also validates
            // the segment against the type's segment variation, and applies wildcards to segments
            // as well.
            return propertyType.VariesByCulture() ? !string.IsNullOrEmpty(culture) : culture == null;
        }
    }

    public class PagedResult<T>
    {
        public PagedResult(long totalItems, long pageNumber, long pageSize)
        {
            TotalItems = totalItems;
            PageNumber = pageNumber;
            PageSize = pageSize;
            TotalPages = pageSize > 0 ? (long)Math.Ceiling(totalItems / (decimal)pageSize) : 1;
        }

        public long PageNumber { get; private set; }
        public long PageSize { get; private set; }
        public long TotalPages { get; private set; }
        public long TotalItems { get; private set; }
        public IEnumerable<T> Items { get; set; }
    }

    public class PropertyType
    {
        public int Id { get; set; }
        public Guid Key { get; set; }
        public string Alias { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PropertyEditorAlias { get; set; }
        public int DataTypeId { get; set; }
        public ContentVariation Variations { get; set; }
        public int SortOrder { get; set; }
    }

    public class PropertyGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; }
        public List<PropertyType> PropertyTypes { get; set; } = new List<PropertyType>();
    }

    public interface IContentTypeBase : IUmbracoEntity
    {
        string Alias { get; }
        string Icon { get; }
        ContentVariation Variations { get; }
        IEnumerable<PropertyType> PropertyTypes { get; }
        IEnumerable<PropertyGroup> PropertyGroups { get; }
        IEnumerable<PropertyType> CompositionPropertyTypes { get; }
        IEnumerable<PropertyGroup> CompositionPropertyGroups { get; }
    }

    public interface IContentType : IContentTypeBase { }

    public class ContentType : EntitySlim, IContentType
    {
        public string Alias { get; set; }
        public string Icon { get; set; }
        public ContentVariation Variations { get; set; }
        public List<PropertyGroup> Groups { get; set; } = new List<PropertyGroup>();
        public IEnumerable<PropertyType> PropertyTypes => Groups.SelectMany(g => g.PropertyTypes);
        public IEnumerable<PropertyGroup> PropertyGroups => Groups;
        /// <summary>
        /// In this stub the composition members return only this type's own grouped properties. In
        /// Umbraco they also include properties inherited from composed content types.
        /// </summary>
        public IEnumerable<PropertyType> CompositionPropertyTypes => PropertyTypes;
        public IEnumerable<PropertyGroup> CompositionPropertyGroups => Groups;
    }

    public interface ISimpleContentType
    {
        int Id { get; }
        Guid Key { get; }
        string Alias { get; }
        string Name { get; }
        string Icon { get; }
        ContentVariation Variations { get; }
    }

    /// <summary>A value of a property for one culture (null: invariant), edited and published.</summary>
    public class PropertyValue
    {
        public string Culture { get; set; }
        public object EditedValue { get; set; }
        public object PublishedValue { get; set; }
    }

    public class Property
    {
        public Property(PropertyType propertyType)
        {
            PropertyType = propertyType;
        }

        public PropertyType PropertyType { get; }
        public string Alias => PropertyType.Alias;
        public int Id => PropertyType.Id;
        public List<PropertyValue> Values { get; set; } = new List<PropertyValue>();

        public object GetValue(string culture = null, string segment = null, bool published = false)
        {
            // The segment argument is ignored here, so a property holds at most one value per
            // culture. Umbraco keeps a separate value for each culture and segment pair.
            var value = Values.FirstOrDefault(v => v.Culture.InvariantEquals(culture) || (v.Culture == null && culture == null));
            return value == null ? null : published ? value.PublishedValue : value.EditedValue;
        }

        public void SetValue(object value, string culture = null, string segment = null)
        {
            // Setting a value here writes only EditedValue and never checks the variation.
            // PublishedValue stays unchanged until something assigns it directly.
            var pvalue = Values.FirstOrDefault(v => v.Culture.InvariantEquals(culture) || (v.Culture == null && culture == null));
            if (pvalue == null) Values.Add(pvalue = new PropertyValue { Culture = culture });
            pvalue.EditedValue = value;
        }
    }

    public class PropertyCollection : List<Property>
    {
        public PropertyCollection() { }
        public PropertyCollection(IEnumerable<Property> properties) : base(properties) { }

        public Property this[string alias] => this.FirstOrDefault(p => p.Alias.InvariantEquals(alias));

        public bool Contains(string alias) => this[alias] != null;
    }

    public class ContentCultureInfos
    {
        public string Culture { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
    }

    public interface IContentBase : IUmbracoEntity
    {
        int ContentTypeId { get; }
        int VersionId { get; }
        int WriterId { get; set; }
        DateTime UpdateDate { get; set; }
        PropertyCollection Properties { get; }
        IEnumerable<string> AvailableCultures { get; }
        bool HasProperty(string propertyTypeAlias);
        object GetValue(string propertyTypeAlias, string culture = null, string segment = null, bool published = false);
        TValue GetValue<TValue>(string propertyTypeAlias, string culture = null, string segment = null, bool published = false);
        void SetValue(string propertyTypeAlias, object value, string culture = null, string segment = null);
        string GetCultureName(string culture);
        void SetCultureName(string value, string culture);
        bool IsCultureAvailable(string culture);
        bool IsDirty();
        bool IsPropertyDirty(string propertyName);
        IEnumerable<string> GetDirtyProperties();
        bool WasDirty();
        bool WasPropertyDirty(string propertyName);
        IEnumerable<string> GetWereDirtyProperties();
        void ResetDirtyProperties(bool rememberDirty);
    }

    public interface IContent : IContentBase
    {
        ISimpleContentType ContentType { get; }
        bool Published { get; set; }
        int PublishedVersionId { get; }
        bool Edited { get; }
    }

    public class Content : EntityBase, IContent, ISimpleContentType
    {
        private string name;
        private int parentId;
        private int sortOrder;

        public Content(string name, int parentId, ContentType contentType)
        {
            this.name = name;
            this.parentId = parentId;
            ContentTypeValue = contentType;
            Properties = new PropertyCollection(contentType.PropertyTypes.Select(p => new Property(p)));
        }

        [JsonIgnore]
        public ContentType ContentTypeValue { get; }

        public ISimpleContentType ContentType => this;
        int ISimpleContentType.Id => ContentTypeValue.Id;
        Guid ISimpleContentType.Key => ContentTypeValue.Key;
        string ISimpleContentType.Alias => ContentTypeValue.Alias;
        string ISimpleContentType.Name => ContentTypeValue.Name;
        string ISimpleContentType.Icon => ContentTypeValue.Icon;
        ContentVariation ISimpleContentType.Variations => ContentTypeValue.Variations;

        public int ContentTypeId => ContentTypeValue.Id;

        public string Name { get => name; set => Set(ref name, value, nameof(Name)); }
        public int ParentId { get => parentId; set => Set(ref parentId, value, nameof(ParentId)); }
        public int SortOrder { get => sortOrder; set => Set(ref sortOrder, value, nameof(SortOrder)); }
        /// <summary>
        /// Path, Level, Trashed, VersionId, Published, Edited and WriterId are plain
        /// auto-properties in this stub, so changing them never marks the content dirty. Umbraco
        /// tracks changes to them.
        /// </summary>
        public string Path { get; set; }
        public int Level { get; set; }
        public bool Trashed { get; set; }
        public int VersionId { get; set; }
        public int PublishedVersionId { get; set; }
        public bool Published { get; set; }
        public bool Edited { get; set; }
        public int WriterId { get; set; }
        public PropertyCollection Properties { get; private set; }
        public Dictionary<string, ContentCultureInfos> CultureInfos { get; private set; } = new Dictionary<string, ContentCultureInfos>(StringComparer.InvariantCultureIgnoreCase);
        public HashSet<string> PublishedCultureSet { get; private set; } = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        public IEnumerable<string> AvailableCultures => CultureInfos.Keys;
        public bool IsCultureAvailable(string culture) => CultureInfos.ContainsKey(culture);

        public bool HasProperty(string propertyTypeAlias) => Properties.Contains(propertyTypeAlias);

        public object GetValue(string propertyTypeAlias, string culture = null, string segment = null, bool published = false)
            => Properties[propertyTypeAlias]?.GetValue(culture, segment, published);

        public TValue GetValue<TValue>(string propertyTypeAlias, string culture = null, string segment = null, bool published = false)
        {
            var attempt = GetValue(propertyTypeAlias, culture, segment, published).TryConvertTo<TValue>();
            return attempt.Success ? attempt.Result : default(TValue);
        }

        public void SetValue(string propertyTypeAlias, object value, string culture = null, string segment = null)
        {
            var property = Properties[propertyTypeAlias]
                ?? throw new InvalidOperationException("No PropertyType exists with the supplied alias \"" + propertyTypeAlias + "\".");
            if (!property.PropertyType.SupportsVariation(culture, segment))
                throw new NotSupportedException("Variation \"" + (culture ?? "<null>") + "\" is not supported by the property type.");
            if (Equals(property.GetValue(culture), value)) return;
            property.SetValue(value, culture, segment);
            OnChanged(nameof(Properties));
        }

        public string GetCultureName(string culture)
        {
            if (culture == null) return Name;
            return CultureInfos.TryGetValue(culture, out var info) ? info.Name : null;
        }

        public void SetCultureName(string value, string culture)
        {
            if (culture == null || !ContentTypeValue.Variations.VariesByCulture())
            {
                Name = value;
                return;
            }
            if (GetCultureName(culture) == value) return;
            CultureInfos[culture] = new ContentCultureInfos { Culture = culture, Name = value, Date = DateTime.Now };
            OnChanged(nameof(CultureInfos));
        }

        /// <summary>A copy of this content, as a version or a copy is kept.</summary>
        public Content Clone()
        {
            var clone = (Content)MemberwiseClone();
            clone.CopyTracking();
            clone.CultureInfos = new Dictionary<string, ContentCultureInfos>(CultureInfos, StringComparer.InvariantCultureIgnoreCase);
            clone.PublishedCultureSet = new HashSet<string>(PublishedCultureSet, StringComparer.InvariantCultureIgnoreCase);
            clone.Properties = new PropertyCollection(Properties.Select(p => new Property(p.PropertyType)
            {
                Values = p.Values.Select(v => new PropertyValue { Culture = v.Culture, EditedValue = v.EditedValue, PublishedValue = v.PublishedValue }).ToList()
            }));
            return clone;
        }
    }

    public static class UdiGetterExtensions
    {
        public static GuidUdi GetUdi(this IContent entity) => new GuidUdi("document", entity.Key);
    }

    public interface IDataType : IUmbracoEntity
    {
        string EditorAlias { get; }
        object Configuration { get; set; }
    }

    public class DataType : EntitySlim, IDataType
    {
        public string EditorAlias { get; set; }
        public object Configuration { get; set; }
    }

    public interface ILanguage
    {
        int Id { get; }
        string IsoCode { get; }
        string CultureName { get; }
        CultureInfo CultureInfo { get; }
        bool IsDefault { get; }
    }

    public class Language : ILanguage
    {
        public int Id { get; set; }
        public string IsoCode { get; set; }
        /// <summary>
        /// CultureName is derived here from .NET's display name for IsoCode rather than stored, and
        /// it cannot be set. GetCultureInfo throws when IsoCode is null or names a culture .NET
        /// does not know.
        /// </summary>
        public string CultureName => CultureInfo.DisplayName;
        public CultureInfo CultureInfo => CultureInfo.GetCultureInfo(IsoCode);
        public bool IsDefault { get; set; }
    }

    public interface IDomain
    {
        int Id { get; }
        string DomainName { get; }
        int? RootContentId { get; }
        int? LanguageId { get; }
        string LanguageIsoCode { get; }
        bool IsWildcard { get; }
    }

    public class UmbracoDomain : IDomain
    {
        public int Id { get; set; }
        public string DomainName { get; set; }
        public int? RootContentId { get; set; }
        public int? LanguageId { get; set; }
        public string LanguageIsoCode { get; set; }
        /// <summary>
        /// A null DomainName throws a NullReferenceException here. Umbraco treats an empty or blank
        /// domain name as a wildcard.
        /// </summary>
        public bool IsWildcard => DomainName.StartsWith("*");
    }

    public interface IDictionaryTranslation
    {
        ILanguage Language { get; }
        int LanguageId { get; }
        string Value { get; set; }
    }

    public class DictionaryTranslation : IDictionaryTranslation
    {
        public DictionaryTranslation(ILanguage language, string value)
        {
            Language = language;
            Value = value;
        }

        public ILanguage Language { get; }
        public int LanguageId => Language.Id;
        public string Value { get; set; }
    }

    public interface IDictionaryItem : IEntity
    {
        Guid? ParentId { get; set; }
        string ItemKey { get; set; }
        IEnumerable<IDictionaryTranslation> Translations { get; set; }
    }

    public class DictionaryItem : IDictionaryItem
    {
        public int Id { get; set; }
        public Guid Key { get; set; }
        public bool HasIdentity => Id != 0;
        public Guid? ParentId { get; set; }
        public string ItemKey { get; set; }
        public IEnumerable<IDictionaryTranslation> Translations { get; set; } = new List<IDictionaryTranslation>();
    }

    public interface IRelationType
    {
        int Id { get; }
        string Alias { get; }
        string Name { get; }
    }

    public class RelationType : IRelationType
    {
        public int Id { get; set; }
        public string Alias { get; set; }
        public string Name { get; set; }
    }

    public interface IRelation
    {
        int Id { get; }
        int ParentId { get; set; }
        int ChildId { get; set; }
        IRelationType RelationType { get; }
        int RelationTypeId { get; }
        string Comment { get; set; }
    }

    public class Relation : IRelation
    {
        public Relation(int parentId, int childId, IRelationType relationType)
        {
            ParentId = parentId;
            ChildId = childId;
            RelationType = relationType;
        }

        public int Id { get; set; }
        public int ParentId { get; set; }
        public int ChildId { get; set; }
        public IRelationType RelationType { get; }
        public int RelationTypeId => RelationType.Id;
        public string Comment { get; set; }
    }
}

namespace Umbraco.Core.Models.Membership
{
    public interface IReadOnlyUserGroup
    {
        int Id { get; }
        string Alias { get; }
        string Name { get; }
        IEnumerable<string> Permissions { get; }
        IEnumerable<string> AllowedSections { get; }
    }

    public interface IUserGroup : IReadOnlyUserGroup
    {
        void AddAllowedSection(string sectionAlias);
    }

    public class UserGroup : IUserGroup
    {
        public int Id { get; set; }
        public string Alias { get; set; }
        public string Name { get; set; }
        public List<string> PermissionList { get; set; } = new List<string>();
        public List<string> SectionList { get; set; } = new List<string>();

        [JsonIgnore] public IEnumerable<string> Permissions => PermissionList;
        [JsonIgnore] public IEnumerable<string> AllowedSections => SectionList;

        public void AddAllowedSection(string sectionAlias)
        {
            if (!SectionList.Contains(sectionAlias)) SectionList.Add(sectionAlias);
        }
    }

    public interface IProfile
    {
        int Id { get; }
        string Name { get; }
    }

    public interface IUser : IProfile
    {
        string Username { get; set; }
        string Email { get; set; }
        string Language { get; set; }
        IEnumerable<IReadOnlyUserGroup> Groups { get; }
        IEnumerable<string> AllowedSections { get; }
        int[] StartContentIds { get; set; }
        void AddGroup(IReadOnlyUserGroup group);
    }

    public class User : IUser
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Language { get; set; } = "en-US";
        public int[] StartContentIds { get; set; } = new[] { -1 };
        public List<UserGroup> GroupList { get; set; } = new List<UserGroup>();

        [JsonIgnore] public IEnumerable<IReadOnlyUserGroup> Groups => GroupList;
        [JsonIgnore] public IEnumerable<string> AllowedSections => GroupList.SelectMany(g => g.AllowedSections).Distinct();

        public void AddGroup(IReadOnlyUserGroup group)
        {
            // The group is cast to this stub's UserGroup, so adding any other IReadOnlyUserGroup
            // implementation throws an InvalidCastException. A group whose alias is already
            // present is skipped.
            if (!GroupList.Any(g => g.Alias == group.Alias)) GroupList.Add((UserGroup)group);
        }
    }

    public class EntityPermission
    {
        public EntityPermission(int groupId, int entityId, string[] assignedPermissions)
        {
            UserGroupId = groupId;
            EntityId = entityId;
            AssignedPermissions = assignedPermissions;
        }

        public int UserGroupId { get; }
        public int EntityId { get; }
        public string[] AssignedPermissions { get; }
    }

    public class EntityPermissionSet
    {
        public EntityPermissionSet(int entityId, IEnumerable<EntityPermission> permissions)
        {
            EntityId = entityId;
            PermissionsSet = permissions.ToList();
        }

        public int EntityId { get; }
        public List<EntityPermission> PermissionsSet { get; }

        public IEnumerable<string> GetAllPermissions() => PermissionsSet.SelectMany(p => p.AssignedPermissions).Distinct();
    }
}
