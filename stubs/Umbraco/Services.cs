// Stand-in for the Umbraco 8 host's services (Umbraco.Core.Services): in-memory content, content
// types, data types, languages, dictionary, domains, entities, relations, users and localized
// text, loaded from the site folder's seed file (App_Data/site.json). Content keeps its versions
// and raises the save events; nothing is written back to the seed file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Umbraco.Core.Events;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Entities;
using Umbraco.Core.Models.Membership;

namespace Umbraco.Core.Services
{
    public class OperationResult
    {
        public bool Success { get; set; }
    }

    public class PublishResult : OperationResult
    {
        public IContent Content { get; set; }
    }

    public interface IContentService
    {
        IContent GetById(int id);
        IContent GetById(Guid key);
        IEnumerable<IContent> GetByIds(IEnumerable<int> ids);
        IContent GetParent(int id);
        IContent GetVersion(int versionId);
        IEnumerable<int> GetVersionIds(int id, int maxRows);
        OperationResult Save(IContent content, int userId = -1, bool raiseEvents = true);
        PublishResult SaveAndPublish(IContent content, string culture = "*", int userId = -1, bool raiseEvents = true);
        IContent Copy(IContent content, int parentId, bool relateToOriginal, bool recursive, int userId = -1);
    }

    public interface IContentTypeService
    {
        IContentType Get(int id);
        IContentType Get(string alias);
        IContentType Get(Guid key);
    }

    public interface IDataTypeService
    {
        IDataType GetDataType(int id);
    }

    public interface ILocalizationService
    {
        IEnumerable<ILanguage> GetAllLanguages();
        ILanguage GetLanguageByIsoCode(string isoCode);
        IDictionaryItem GetDictionaryItemById(int id);
        IDictionaryItem GetDictionaryItemById(Guid id);
        IDictionaryItem GetDictionaryItemByKey(string key);
        IEnumerable<IDictionaryItem> GetDictionaryItemChildren(Guid parentId);
        IEnumerable<IDictionaryItem> GetRootDictionaryItems();
        void Save(IDictionaryItem dictionaryItem, int userId = -1);
    }

    public interface IDomainService
    {
        IEnumerable<IDomain> GetAssignedDomains(int contentId, bool includeWildcards);
    }

    public interface IEntityService
    {
        IEntitySlim Get(int id);
        IEnumerable<IEntitySlim> GetAll(UmbracoObjectTypes objectType, params int[] ids);
        IEnumerable<TreeEntityPath> GetAllPaths(UmbracoObjectTypes objectType, params int[] ids);
        IEnumerable<IEntitySlim> GetDescendants(int id);
    }

    public interface IRelationService
    {
        IEnumerable<IRelation> GetByParentId(int id);
        IEnumerable<IRelation> GetByChildId(int id);
        IRelationType GetRelationTypeByAlias(string alias);
        IRelationType GetRelationTypeById(int id);
        void Save(IRelation relation);
    }

    public interface IUserService
    {
        IUser GetUserById(int id);
        IUser GetByUsername(string username);
        IEnumerable<IUser> GetUsersById(params int[] ids);
        IEnumerable<IUser> GetAll(long pageIndex, int pageSize, out long totalRecords);
        void Save(IUser user, bool raiseEvents = true);
        IUserGroup GetUserGroupByAlias(string alias);
        void Save(IUserGroup userGroup, int[] userIds = null, bool raiseEvents = true);
        IEnumerable<EntityPermission> GetPermissions(IUser user, params int[] nodeIds);
        EntityPermissionSet GetPermissionsForPath(IUser user, string path);
    }

    public interface ILocalizedTextService
    {
        string Localize(string key, CultureInfo culture, IDictionary<string, string> tokens = null);
        string Localize(string key);
        string Localize(string area, string alias);
        /// <summary>Tokens fill %0%, %1% … in the text.</summary>
        string Localize(string key, string[] tokens);
    }

    public class ServiceContext
    {
        public IContentService ContentService { get; set; }
        public IContentTypeService ContentTypeService { get; set; }
        public IDataTypeService DataTypeService { get; set; }
        public ILocalizationService LocalizationService { get; set; }
        public IDomainService DomainService { get; set; }
        public IEntityService EntityService { get; set; }
        public IRelationService RelationService { get; set; }
        public IUserService UserService { get; set; }
        public ILocalizedTextService TextService { get; set; }
    }
}

namespace Umbraco.Core.Services.Implement
{
    /// <summary>What the seed file holds, and what the services keep in memory.</summary>
    public class SiteData
    {
        public List<Language> Languages { get; set; } = new List<Language>();
        public List<UmbracoDomain> Domains { get; set; } = new List<UmbracoDomain>();
        public List<DataType> DataTypes { get; set; } = new List<DataType>();
        public List<ContentType> ContentTypes { get; set; } = new List<ContentType>();
        public List<SeedContent> Content { get; set; } = new List<SeedContent>();
        public List<DictionaryItemSeed> Dictionary { get; set; } = new List<DictionaryItemSeed>();
        public List<RelationType> RelationTypes { get; set; } = new List<RelationType>();
        public List<SeedRelation> Relations { get; set; } = new List<SeedRelation>();
        public List<UserGroup> UserGroups { get; set; } = new List<UserGroup>();
        public List<SeedUser> Users { get; set; } = new List<SeedUser>();

        public class SeedContent
        {
            public int Id { get; set; }
            public Guid Key { get; set; }
            public int ParentId { get; set; } = -1;
            public string ContentType { get; set; }
            public string Name { get; set; }
            public int SortOrder { get; set; }
            public bool Published { get; set; } = true;
            /// <summary>Culture variant names, by culture.</summary>
            public Dictionary<string, string> Cultures { get; set; } = new Dictionary<string, string>();
            /// <summary>Values by property alias, or by "alias@culture" for a culture variant.</summary>
            public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
        }

        public class DictionaryItemSeed
        {
            public int Id { get; set; }
            public Guid Key { get; set; }
            public Guid? ParentId { get; set; }
            public string ItemKey { get; set; }
            public Dictionary<string, string> Translations { get; set; } = new Dictionary<string, string>();
        }

        public class SeedRelation
        {
            public int ParentId { get; set; }
            public int ChildId { get; set; }
            public string RelationType { get; set; }
        }

        public class SeedUser : User
        {
            public List<string> GroupAliases { get; set; } = new List<string>();
        }

        public static SiteData Load(string file) => Newtonsoft.Json.JsonConvert.DeserializeObject<SiteData>(File.ReadAllText(file));
    }

    public class ContentService : IContentService
    {
        public static event TypedEventHandler<IContentService, ContentSavingEventArgs> Saving;
        public static event TypedEventHandler<IContentService, ContentSavedEventArgs> Saved;
        public static event TypedEventHandler<IContentService, MoveEventArgs<IContent>> Moved;
        public static event TypedEventHandler<IContentService, MoveEventArgs<IContent>> Trashed;

        private readonly Dictionary<int, Content> items = new Dictionary<int, Content>();
        private readonly Dictionary<int, Content> versions = new Dictionary<int, Content>();
        private readonly IRelationService relationService;
        private int nextVersion = 1;

        public ContentService(SiteData data, IContentTypeService contentTypeService, IRelationService relationService)
        {
            this.relationService = relationService;
            foreach (var seed in data.Content.OrderBy(c => c.ParentId == -1 ? 0 : 1))
            {
                var content = new Content(seed.Name, seed.ParentId, (ContentType)contentTypeService.Get(seed.ContentType))
                {
                    Id = seed.Id,
                    Key = seed.Key == Guid.Empty ? Guid.NewGuid() : seed.Key,
                    SortOrder = seed.SortOrder
                };
                foreach (var culture in seed.Cultures)
                    content.SetCultureName(culture.Value, culture.Key);
                foreach (var value in seed.Values)
                {
                    var parts = value.Key.Split('@');
                    var raw = value.Value is Newtonsoft.Json.Linq.JToken token && token.Type != Newtonsoft.Json.Linq.JTokenType.String
                        ? token.ToString(Newtonsoft.Json.Formatting.None) : value.Value?.ToString();
                    content.SetValue(parts[0], raw, parts.Length > 1 ? parts[1] : null);
                }
                items[content.Id] = content;
            }

            foreach (var content in items.Values.OrderBy(c => c.Id))
            {
                SetPath(content);
                var seed = data.Content.First(c => c.Id == content.Id);
                StoreVersion(content);
                if (seed.Published) Publish(content, "*");
                content.ResetDirtyProperties(false);
            }
        }

        private void SetPath(Content content)
        {
            var parent = content.ParentId == -1 ? null : items[content.ParentId];
            content.Path = (parent == null ? "-1" : parent.Path) + "," + content.Id;
            content.Level = parent == null ? 1 : parent.Level + 1;
        }

        private void StoreVersion(Content content)
        {
            content.VersionId = nextVersion++;
            versions[content.VersionId] = content.Clone();
        }

        private void Publish(Content content, string culture)
        {
            foreach (var property in content.Properties)
                foreach (var value in property.Values.Where(v => culture == "*" || v.Culture == null || v.Culture.InvariantEquals(culture)))
                    value.PublishedValue = value.EditedValue;
            if (culture == "*")
                foreach (var c in content.AvailableCultures) content.PublishedCultureSet.Add(c);
            else
                content.PublishedCultureSet.Add(culture);
            content.Published = true;
            content.PublishedVersionId = content.VersionId;
            versions[content.VersionId] = content.Clone();
        }

        private Content Find(int id) => items.TryGetValue(id, out var content) ? content : null;

        public IContent GetById(int id) => Find(id);

        public IContent GetById(Guid key) => items.Values.FirstOrDefault(c => c.Key == key);

        public IEnumerable<IContent> GetByIds(IEnumerable<int> ids) => ids.Select(Find).Where(c => c != null).ToList();

        public IContent GetParent(int id)
        {
            var content = GetById(id);
            return content == null ? null : Find(content.ParentId);
        }

        public IEnumerable<IContent> GetChildren(int id) => items.Values.Where(c => c.ParentId == id).OrderBy(c => c.SortOrder).ToList();

        internal IEnumerable<Content> All => items.Values;

        public IContent GetVersion(int versionId) => versions.TryGetValue(versionId, out var version) ? version.Clone() : null;

        public IEnumerable<int> GetVersionIds(int id, int maxRows)
            => versions.Values.Where(v => v.Id == id).Select(v => v.VersionId).OrderByDescending(v => v).Take(maxRows).ToList();

        public OperationResult Save(IContent content, int userId = -1, bool raiseEvents = true)
        {
            var item = (Content)content;
            item.UpdateDate = DateTime.Now;
            if (raiseEvents)
            {
                var saving = new ContentSavingEventArgs(new[] { content });
                Saving?.Invoke(this, saving);
                if (saving.Cancel) return new OperationResult { Success = false };
            }

            if (!item.HasIdentity)
            {
                // A new item's id is the highest id in memory plus one, or 1001 when there is
                // none, so ids 1050 and 1061 give 1062. Umbraco takes the id from the database
                // instead, and makes a sibling name unique with a suffix such as (1), which is not
                // done here.
                item.Id = items.Keys.DefaultIfEmpty(1000).Max() + 1;
                if (item.Key == Guid.Empty) item.Key = Guid.NewGuid();
                item.SortOrder = GetChildren(item.ParentId).Count();
                SetPath(item);
            }
            item.WriterId = userId;
            item.Edited = true;
            items[item.Id] = item;
            StoreVersion(item);
            item.ResetDirtyProperties(true);

            if (raiseEvents) Saved?.Invoke(this, new ContentSavedEventArgs(new[] { content }));
            return new OperationResult { Success = true };
        }

        public PublishResult SaveAndPublish(IContent content, string culture = "*", int userId = -1, bool raiseEvents = true)
        {
            // Only the save events fire here, and property values are not validated before
            // publishing; Umbraco also raises its publishing and published events and refuses to
            // publish invalid or missing mandatory values.
            var result = Save(content, userId, raiseEvents);
            if (!result.Success) return new PublishResult { Success = false, Content = content };
            var item = (Content)content;
            Publish(item, culture ?? "*");
            item.Edited = false;
            return new PublishResult { Success = true, Content = content };
        }

        public IContent Copy(IContent content, int parentId, bool relateToOriginal, bool recursive, int userId = -1)
        {
            var copy = ((Content)content).Clone();
            copy.Id = 0;
            copy.Key = Guid.NewGuid();
            copy.ParentId = parentId;
            copy.Published = false;
            copy.PublishedCultureSet.Clear();
            // The copy keeps the original's name and raises no copy events, unlike Umbraco, which
            // raises its copying and copied events around a copy.
            Save(copy, userId, raiseEvents: false);

            if (relateToOriginal)
            {
                var relationType = relationService.GetRelationTypeByAlias("relateDocumentOnCopy");
                relationService.Save(new Relation(content.Id, copy.Id, relationType));
            }

            if (recursive)
                foreach (var child in GetChildren(content.Id).ToList())
                    Copy(child, copy.Id, relateToOriginal, true, userId);

            return copy;
        }
    }

    public class ContentTypeService : IContentTypeService
    {
        private readonly List<ContentType> types;

        public ContentTypeService(SiteData data)
        {
            types = data.ContentTypes;
        }

        public IContentType Get(int id) => types.FirstOrDefault(t => t.Id == id);
        public IContentType Get(string alias) => types.FirstOrDefault(t => t.Alias.InvariantEquals(alias));
        public IContentType Get(Guid key) => types.FirstOrDefault(t => t.Key == key);
    }

    public class DataTypeService : IDataTypeService
    {
        private readonly List<DataType> dataTypes;

        public DataTypeService(SiteData data)
        {
            dataTypes = data.DataTypes;
        }

        public IDataType GetDataType(int id) => dataTypes.FirstOrDefault(d => d.Id == id);
    }

    public class LocalizationService : ILocalizationService
    {
        private readonly List<Language> languages;
        private readonly List<DictionaryItem> dictionary;

        public LocalizationService(SiteData data)
        {
            languages = data.Languages;
            dictionary = data.Dictionary.Select(d => new DictionaryItem
            {
                Id = d.Id,
                Key = d.Key,
                ParentId = d.ParentId,
                ItemKey = d.ItemKey,
                Translations = d.Translations.Select(t => (IDictionaryTranslation)new DictionaryTranslation(GetLanguageByIsoCode(t.Key), t.Value)).ToList()
            }).ToList();
        }

        public IEnumerable<ILanguage> GetAllLanguages() => languages;
        public ILanguage GetLanguageByIsoCode(string isoCode) => languages.FirstOrDefault(l => l.IsoCode.InvariantEquals(isoCode));
        public IDictionaryItem GetDictionaryItemById(int id) => dictionary.FirstOrDefault(d => d.Id == id);
        public IDictionaryItem GetDictionaryItemById(Guid id) => dictionary.FirstOrDefault(d => d.Key == id);
        public IDictionaryItem GetDictionaryItemByKey(string key) => dictionary.FirstOrDefault(d => d.ItemKey.InvariantEquals(key));
        public IEnumerable<IDictionaryItem> GetDictionaryItemChildren(Guid parentId) => dictionary.Where(d => d.ParentId == parentId);
        public IEnumerable<IDictionaryItem> GetRootDictionaryItems() => dictionary.Where(d => d.ParentId == null);

        public void Save(IDictionaryItem dictionaryItem, int userId = -1)
        {
            if (!dictionary.Contains(dictionaryItem)) dictionary.Add((DictionaryItem)dictionaryItem);
        }
    }

    public class DomainService : IDomainService
    {
        private readonly List<UmbracoDomain> domains;

        public DomainService(SiteData data)
        {
            domains = data.Domains;
        }

        public IEnumerable<IDomain> GetAssignedDomains(int contentId, bool includeWildcards)
            => domains.Where(d => d.RootContentId == contentId && (includeWildcards || !d.IsWildcard));
    }

    public class EntityService : IEntityService
    {
        private readonly ContentService contentService;

        public EntityService(IContentService contentService)
        {
            this.contentService = (ContentService)contentService;
        }

        private static IEntitySlim ToEntity(Content c, IEnumerable<Content> all) => new EntitySlim
        {
            Id = c.Id, Key = c.Key, Name = c.Name, ParentId = c.ParentId, Path = c.Path,
            Level = c.Level, SortOrder = c.SortOrder, Trashed = c.Trashed, HasChildren = all.Any(x => x.ParentId == c.Id)
        };

        private IEnumerable<IEntitySlim> Where(Func<Content, bool> predicate)
        {
            var all = contentService.All.ToList();
            return all.Where(predicate).OrderBy(c => c.Level).ThenBy(c => c.SortOrder).Select(c => ToEntity(c, all)).ToList();
        }

        public IEntitySlim Get(int id) => Where(c => c.Id == id).FirstOrDefault();
        /// <summary>
        /// The object type is ignored, so every call searches content only, while Umbraco returns
        /// entities of the type asked for, such as media or members.
        /// </summary>
        public IEnumerable<IEntitySlim> GetAll(UmbracoObjectTypes objectType, params int[] ids) => Where(c => ids.Length == 0 || ids.Contains(c.Id));
        public IEnumerable<TreeEntityPath> GetAllPaths(UmbracoObjectTypes objectType, params int[] ids)
            => GetAll(objectType, ids).Select(e => new TreeEntityPath { Id = e.Id, Path = e.Path }).ToList();
        public IEnumerable<IEntitySlim> GetDescendants(int id) => Where(c => c.Path.Split(',').Skip(1).Contains(id.ToString()) && c.Id != id);
    }

    public class RelationService : IRelationService
    {
        private readonly List<RelationType> relationTypes;
        private readonly List<IRelation> relations = new List<IRelation>();

        public RelationService(SiteData data)
        {
            relationTypes = data.RelationTypes;
            foreach (var seed in data.Relations)
                Save(new Relation(seed.ParentId, seed.ChildId, GetRelationTypeByAlias(seed.RelationType)));
        }

        public IEnumerable<IRelation> GetByParentId(int id) => relations.Where(r => r.ParentId == id).ToList();
        public IEnumerable<IRelation> GetByChildId(int id) => relations.Where(r => r.ChildId == id).ToList();
        public IRelationType GetRelationTypeByAlias(string alias) => relationTypes.FirstOrDefault(r => r.Alias.InvariantEquals(alias));
        public IRelationType GetRelationTypeById(int id) => relationTypes.FirstOrDefault(r => r.Id == id);

        public void Save(IRelation relation)
        {
            // A relation that already has an id is left as it is and not stored again, whereas
            // Umbraco updates it. A new relation gets the current count plus one, so the third
            // relation saved gets id 3.
            if (relation.Id == 0)
            {
                ((Relation)relation).Id = relations.Count + 1;
                relations.Add(relation);
            }
        }
    }

    public class UserService : IUserService
    {
        private readonly List<UserGroup> groups;
        private readonly List<User> users;

        public UserService(SiteData data)
        {
            groups = data.UserGroups;
            users = data.Users.Select(u =>
            {
                u.GroupList = u.GroupAliases.Select(a => groups.First(g => g.Alias == a)).ToList();
                return (User)u;
            }).ToList();
        }

        public IUser GetUserById(int id) => users.FirstOrDefault(u => u.Id == id);
        public IUser GetByUsername(string username) => users.FirstOrDefault(u => u.Username.InvariantEquals(username));
        public IEnumerable<IUser> GetUsersById(params int[] ids) => users.Where(u => ids.Contains(u.Id));

        public IEnumerable<IUser> GetAll(long pageIndex, int pageSize, out long totalRecords)
        {
            totalRecords = users.Count;
            return users.Skip((int)pageIndex * pageSize).Take(pageSize);
        }

        public void Save(IUser user, bool raiseEvents = true)
        {
            if (!users.Contains(user)) users.Add((User)user);
        }

        public IUserGroup GetUserGroupByAlias(string alias) => groups.FirstOrDefault(g => g.Alias.InvariantEquals(alias));

        public void Save(IUserGroup userGroup, int[] userIds = null, bool raiseEvents = true)
        {
            // The user ids are ignored here; when they are given, Umbraco replaces the group's
            // members with exactly those users.
            if (!groups.Contains(userGroup)) groups.Add((UserGroup)userGroup);
        }

        /// <summary>Each node gets the default permissions of the user's groups.</summary>
        public IEnumerable<EntityPermission> GetPermissions(IUser user, params int[] nodeIds)
            => nodeIds.SelectMany(id => user.Groups.Select(g => new EntityPermission(g.Id, id, g.Permissions.ToArray()))).ToList();

        public EntityPermissionSet GetPermissionsForPath(IUser user, string path)
        {
            // Only the last id of the path is used, and it gets the groups' default permissions,
            // so "-1,1050,1061" gives node 1061, and a last part that is not a number makes
            // int.Parse throw. Umbraco instead takes permissions set explicitly on nodes along the
            // path into account.
            var id = int.Parse(path.Split(',').Last());
            return new EntityPermissionSet(id, GetPermissions(user, id));
        }
    }

    /// <summary>Texts from the lang files of the site folder (config/lang and App_Plugins/*/lang).</summary>
    public class LocalizedTextService : ILocalizedTextService
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        public LocalizedTextService(string siteRoot)
        {
            var files = new[] { Path.Combine(siteRoot, "config", "lang"), Path.Combine(siteRoot, "App_Plugins") }
                .Where(Directory.Exists)
                .SelectMany(d => Directory.GetFiles(d, "en-US.xml", SearchOption.AllDirectories));
            foreach (var file in files)
                foreach (var area in XElement.Load(file).Elements("area"))
                    foreach (var key in area.Elements("key"))
                        texts[(string)area.Attribute("alias") + "/" + (string)key.Attribute("alias")] = key.Value;
        }

        public string Localize(string key) => Localize(key, CultureInfo.CurrentUICulture);

        public string Localize(string area, string alias) => Localize(area + "/" + alias, CultureInfo.CurrentUICulture);

        public string Localize(string key, string[] tokens)
            => Localize(key, CultureInfo.CurrentUICulture, tokens.Select((t, i) => new { t, i }).ToDictionary(x => x.i.ToString(), x => x.t));

        /// <summary>
        /// The culture argument is ignored and only en-US texts are loaded, whereas Umbraco picks
        /// the texts of the culture asked for.
        /// </summary>
        public string Localize(string key, CultureInfo culture, IDictionary<string, string> tokens = null)
        {
            if (!texts.TryGetValue(key, out var text)) return "[" + key.Split('/').Last() + "]";
            foreach (var token in tokens ?? new Dictionary<string, string>())
                text = text.Replace("%" + token.Key + "%", token.Value);
            return text;
        }
    }
}
