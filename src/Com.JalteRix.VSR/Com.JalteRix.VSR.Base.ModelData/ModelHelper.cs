/*
 * Static helpers for entities: ID lookup, storing string lists in one text property, tag-ID lists,
 * script version strings, owner checks and account-kind checks. List values are turned into one
 * string using the separator from the property's DYNTAGS.STRCOLL tag, which GetStrCollSeparator
 * reads for every get, set and contains call. Tag operations parse an ID list, change the IDs and
 * resolve them again to TagItem entities through IDList.ToEntities. Ownership is coded as an owner
 * ID: WellKnownIDs.NullID or a null RoleAssignment means public, and any other value means private
 * to that account.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public static class ModelHelper
    {
        /// <summary>Standardized method of retrieving an entity with an ID. If the ID is zero, then it will not call the EntityContext.</summary>
        public static EntityType GetEntityByID<EntityType>(EntityContext ctx, long id) where EntityType : BaseEntity
        {
            // For a reference type this is null, so an ID of exactly zero yields null; any other
            // ID, negative ones included, is passed to the context.
            EntityType result = default(EntityType);
            if (id != 0)
                result = ctx.GetEntity<EntityType>(id);
            return result;
        }

        #region StrCollProp

        public static string GetStrCollSeparator(PropertySchema prop, string expectedValue = "")
        {
            // The separator declared on the property's tag wins over the caller's expected value.
            // For example, tag ";" and expected "," logs a mismatch and still returns ";".
            string separator = prop.GetTag(DYNTAGS.STRCOLL, string.Empty);
            if (!string.IsNullOrEmpty(separator))
            {
                if (!string.IsNullOrEmpty(expectedValue))
                    Log.ASR.DbgAssertFormat(expectedValue.Equals(separator, StringComparison.Ordinal), "STRCOLL parameter {0}.{1}: separator mismatch - declared '{2}', expected '{3}'", prop.Owner.ClassName, prop.Name, separator, expectedValue);
                return separator;
            }

            // With no tag, the caller's expected value is returned instead, and it may be the
            // empty default.
            Log.ASR.DbgAssertFormat("Missing DYNTAGS.STRCOLL tag on {0}.{1} - expected '{2}'!", prop.Owner.ClassName, prop.Name, expectedValue);
            return expectedValue;
        }
        
        /// <summary>Helper to ensure and document formatting standardization of a string collection type</summary>
        public static void SetStrCollProp(this BaseEntity entity, SchemaDataProperty prop, IEnumerable<string> values, string expectedSeparator = "")
        {
            string separator = GetStrCollSeparator(prop, expectedSeparator);
            string strValue = string.Join(separator, values);

            // The boolean result of this check is not used, so the joined string is written even
            // when the property is not a string.
            Log.ASR.DbgAssertFormat(prop.ClrType == typeof(string), "ModelHelper.SetStrCollProp type mismatch - Property {0}.{1} is not a string collection!", prop.Owner.ClassName, prop.Name);
            prop.SetData(entity, strValue);
        }

        public static IEnumerable<string> GetStrCollProp(this BaseEntity entity, SchemaDataProperty prop, string expectedSeparator = "")
        {
            string separator = GetStrCollSeparator(prop, expectedSeparator);

            Log.ASR.DbgAssertFormat(prop.ClrType == typeof(string), "ModelHelper.GetStrCollProp type mismatch - Property {0}.{1} is not a string collection!", prop.Owner.ClassName, prop.Name);
            prop.GetData(entity, out string strValue);
            // A null or empty stored value gives an empty array rather than a collection with one
            // empty item.
            if (string.IsNullOrEmpty(strValue))
                return new string[0];
            else
                return strValue.StringToColl(separator, false);
        }

        #endregion

        #region ParameterSet

        /// <summary>
        /// Values are joined with a comma unless some value contains a comma, in which case the
        /// property's separator is used. For example, ["a","b"] with ";" gives "a,b", and
        /// ["a,b","c"] gives "a,b;c". An empty input gives "".
        /// </summary>
        private static string _CompileToParameterSetString(IEnumerable<string> pSets, string sep)
        {
            List<string> pList = new List<string>(pSets);
            string concat = string.Join("", pList);
            if (!concat.Contains(","))
                return string.Join(",", pList);

            if (pList.Count == 1)
                pList.Add("");  // to mark sep[0]==',' on decompile(!)
            return string.Join(sep, pList);
        }

        /// <summary>Create a list of values from a parameter set string. If the string does not contain the given separator, ',' is used instead.</summary>
        public static IEnumerable<string> DecompileParameterSet(this string value, string sep)
        {
            // value must not be null and sep must not be empty. An empty sep is found in every
            // string, so it stays empty, and sep[0] then throws.
            if (!value.Contains(sep))
                sep = ",";

            // Only the first character of sep is used for splitting, so a separator longer than
            // one character splits on its first character alone.
            IEnumerable<string> parameterSets = value.StringToColl(sep[0], true);
            return parameterSets;
        }

        private static bool _ParameterSetContains(string pSets, string parameterset, string separator)
        {
            List<string> sets = DecompileParameterSet(pSets, separator).ToList();
            // Matching ignores case under the invariant culture, so "Default" matches a stored
            // "default".
            return sets.Contains(parameterset, StringComparer.InvariantCultureIgnoreCase);
        }

        public static bool ParameterSetContains(this string parameterset, BaseEntity entity, SchemaDataProperty prop, string expectedSeparator = "")
        {
            // The match uses the string that GetData returns, not its out value, and uses the same
            // tag-derived separator that CompileToParameterSetString writes with.
            string pSets = prop.GetData(entity, out string strValue);
            string separator = GetStrCollSeparator(prop, expectedSeparator);
            return _ParameterSetContains(pSets, parameterset, separator);
        }

        public static void CompileToParameterSetString(this BaseEntity entity, SchemaDataProperty prop, IEnumerable<string> values, string expectedSeparator = "")
        {
            string separator = GetStrCollSeparator(prop, expectedSeparator);
            string strValue = _CompileToParameterSetString(values, separator);

            Log.ASR.DbgAssertFormat(prop.ClrType == typeof(string), "ModelHelper.SetStrCollProp type mismatch - Property {0}.{1} is not a string collection!", prop.Owner.ClassName, prop.Name);
            prop.SetData(entity, strValue);
        }

        #endregion

        public static IEnumerable<EntityType> GetUnique<EntityType>(IEnumerable<EntityType> entities) where EntityType : BaseEntity
        {
            SparseArray<EntityType> sparse = new SparseArray<EntityType>(entities);
            return sparse.Values;
        }

        /// <summary>
        /// WinTreeView has the same value as byName, so GetSorted sorts it by display name. keep
        /// and any unlisted value return the input unchanged.
        /// </summary>
        public enum EntitySorter { keep, byID, byName, WinTreeView = byName };

        public static IEnumerable<EntityType> GetSorted<EntityType>(IEnumerable<EntityType> entities, EntitySorter sorter) where EntityType : BaseEntity
        {
            switch (sorter)
            {
                case EntitySorter.byID:
                    // OrderBy is stable and deferred, so entities with equal keys keep their input
                    // order, and sorting runs only when the result is enumerated.
                    return entities.OrderBy(e => e.ID);

                case EntitySorter.byName:
                    return entities.OrderBy(e => e.DisplayName);
            }
            return entities;
        }

        public static IEnumerable<EntityType> ValidateEntityList<EntityType>(IEnumerable<EntityType> entities, bool unique = false, EntitySorter sorter = EntitySorter.keep) where EntityType : BaseEntity
        {
            // Zombies are filtered out before GetUnique and sorting run. The Where is lazy, so the
            // zombie check runs when the caller enumerates the result.
            entities = entities.Where(e => !e.IsZombie());
            if (unique)
                entities = GetUnique(entities);
            return GetSorted(entities, sorter);
        }

        #region TagItem management

        /// <summary>Given an IDLIST of stored tag entity ids, return the valid tag entities. Does not sort, so order stays stable.</summary>
        public static IEnumerable<TagItem> ToValidTags(string IDLIST_Tags, EntityContext ctx)
        {
            IEnumerable<TagItem> tags = IDList.ToEntities<TagItem>(IDLIST_Tags, ctx, true, true);
            return tags;
        }

        public static string ValidateTagIDs(string IDLIST_Tags, EntityContext ctx)
        {
            var tags = ToValidTags(IDLIST_Tags, ctx);
            // The tag-ID string is rebuilt from the tags that resolved, which drops any IDs that
            // ToValidTags does not return.
            return IDList.ToSerializedIDs(tags, true);
        }

        /// <summary>Given a list of stored tag entities, combine their names sorted into a single string</summary>
        public static string ToTagNames(IEnumerable<TagItem> tags)
        {
            // Names are lower-cased for the sort key only, so "beta" sorts before "Gamma" while
            // the output keeps its original casing.
            return IDList.DisplayList(tags.OrderBy(t => t.DisplayName.ToLowerInvariant()));
        }

        public static string ToTagNames(this IIDListTags entityWithTags, EntityContext ctx)
        {
            return ToTagNames(entityWithTags.IDLIST_Tags, ctx);
        }

        public static string ToTagNames(string IDLIST_Tags, EntityContext ctx)
        {
            var tags = ToValidTags(IDLIST_Tags, ctx);
            return ToTagNames(tags);
        }

        public static IEnumerable<TagItem> AddTag(this string IDLIST_Tags, TagItem tagToAdd, EntityContext ctx)
        {
            // A null tag becomes ID 0, which adds nothing, but the existing IDs are still resolved
            // again.
            return AddTag(IDLIST_Tags, tagToAdd?.ID ?? 0, ctx);
        }

        public static IEnumerable<TagItem> AddTag(string IDLIST_Tags, long tagIDToAdd, EntityContext ctx)
        {
            List<long> tidList = IDList.ToIDs(IDLIST_Tags).ToList();
            return AddTag(tidList, tagIDToAdd, ctx);
        }

        public static IEnumerable<TagItem> AddTag(this IEnumerable<TagItem> tags, long tagIDToAdd, EntityContext ctx)
        {
            IEnumerable<long> tidList = IDList.ToIDs(tags);
            return AddTag(tidList, tagIDToAdd, ctx);
        }

        public static IEnumerable<TagItem> AddTag(IEnumerable<long> tagids, long tagIDToAdd, EntityContext ctx)
        {
            List<long> tidList = tagids.ToList();
            // Zero and IDs already present are ignored. A new ID is appended, so existing tags
            // keep their order.
            if (tagIDToAdd != 0 && !tidList.Contains(tagIDToAdd))
                tidList.Add(tagIDToAdd);
            return IDList.ToEntities<TagItem>(tidList, ctx, true, true);
        }


        public static IEnumerable<TagItem> RemoveTag(this string IDLIST_Tags, long tagIDToRemove, EntityContext ctx)
        {
            List<long> tidList = IDList.ToIDs(IDLIST_Tags).ToList();
            return RemoveTag(tidList, tagIDToRemove, ctx);
        }

        public static IEnumerable<TagItem> RemoveTag(IEnumerable<long> tagids, long tagIDToRemove, EntityContext ctx)
        {
            List<long> tidList = tagids.ToList();

            // List.Remove drops only the first occurrence. An absent ID leaves the list unchanged,
            // but it is still resolved again.
            if (tidList.Contains(tagIDToRemove))
            {
                tidList.Remove(tagIDToRemove);
            }
            return IDList.ToEntities<TagItem>(tidList, ctx, true, true);
        }


        /// <summary>Combine and return a sorted list of all tags used by the given entities. If using this method then the initial tags should be empty for only active tags - if the initial tag collection is from all available tags, then all should be used (then this method loses the sense of getting the 'consolidated' tags)</summary>
        public static IEnumerable<TagItem> GetConsolidatedTags<EntityType>(IEnumerable<EntityType> items, EntityContext ctx, EntitySorter sorter = EntitySorter.keep, IEnumerable<TagItem> initialTags = null) where EntityType : BaseEntity, IIDListTags
        {
            SparseArray<TagItem> tagSet = new SparseArray<TagItem>(initialTags, false);
            foreach (var entity in items)
            {
                string tags = entity.IDLIST_Tags;
                var entityTags = ToValidTags(tags, ctx);
                // Each entity's tags are resolved and then merged into the set that was seeded
                // with initialTags.
                tagSet.TryAdd(entityTags, false);
            }
            // ToList runs the sort once, so the caller gets a fixed list rather than a lazy query.
            return GetSorted(tagSet.Values, sorter).ToList();
        }

        #endregion

        #region Versions

        public static string GetScriptVersionString(PSScript script)
        {
            DateTime version = script.RT_LastEdited;
            // The "s" format gives yyyy-MM-ddTHH:mm:ss with invariant culture. The 'Z' suffix is
            // appended as text, and the DateTime is not converted to UTC first.
            string semanticVersion = version.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            return semanticVersion + 'Z';
        }

        public static string GetScriptVersionFileString(PSScript script)
        {
            DateTime version = script.RT_LastEdited;
            string fileVersion = version.Date2FileVersion();
            return fileVersion;
        }

        #endregion


        #region Script and Selection

        public static void StoreTagIDs(ScriptRef script, string tagids)
        {
            // The ID list is written to the script and copied to its proxy when one exists, so
            // both hold the same tag list.
            script.IDLIST_Tags = tagids;
            ScriptProxy sdd = script.GetMyScriptProxy();
            if (sdd != null)
                sdd.IDLIST_Tags = tagids;
        }

        public static string GetQueryCredName(SelectionQuery sel)
        {
            // Returns null for a missing selection or a credential ID of zero. Otherwise it gives
            // the credentials class key, a colon and the ID.
            if (sel == null || sel.MyUserCredential_ID == 0)
                return null;
            return string.Format("{0}:{1}", UserCredentials.RawSchema.ClassKey, sel.MyUserCredential_ID);
        }

        public static SchemaRegistry GetEntityInfoRegistry()
        {
            // Each call builds a new registry holding only the EntityInfo schema.
            var entityInfoDiscovery = new SchemaRegistry();
            entityInfoDiscovery.RegisterSchema(EntityInfo.Schema);
            return entityInfoDiscovery;
        }

        #endregion

        #region Owner check

        public static bool IsPrivate(RoleAssignment owner)
        {
            // Any non-null assignment counts as private. Public is represented only by null.
            return owner != null;
        }

        public static bool IsPrivate(long ownerID)
        {
            return ownerID != WellKnownIDs.NullID;
        }

        public static bool IsPublic(RoleAssignment owner)
        {
            return !IsPrivate(owner);
        }

        public static bool IsPublic(long ownerID)
        {
            return !IsPrivate(ownerID);
        }

        public static long GetOwnerSpecifier(this RoleAssignment owner)
        {
            // Null maps to NullID, so the specifier of a null account agrees with IsPublic(long).
            return owner == null? WellKnownIDs.NullID : owner.ID;
        }

        public static string GetOwnerDbgString(this RoleAssignment owner)
        {
            if (owner != null)
                return $"private for '{owner.DisplayName}'";
            return "public";
        }

        /// <summary>True if entity is not nil AND not owned privately.</summary>
        public static bool IsPublicEntity(this BaseOwnedEntity entity)
        {
            return (entity != null && !entity.IsOwnedPrivate());
        }

        public static RoleAssignment GetEntityOwner(BaseOwnedEntity entity)
        {
            return entity?.GetMyOwner<RoleAssignment>();
        }

        public static void SetEntityOwner(BaseOwnedEntity entity, RoleAssignment owner)
        {
            entity?.SetMyOwner(owner);
        }

        public static RoleAssignment GetOwner(long ownerID, EntityContext ctx)
        {
            return ctx.GetEntity<RoleAssignment>(ownerID);
        }

        public static string GetOwnerName(RoleAssignment owner)
        {
            if (owner == null)
                return string.Empty;
            return owner.DisplayName;
        }

        public static string GetOwnerName(long ownerID, EntityContext ctx)
        {
            // A public ID gives an empty string and does not need a context. A private ID with no
            // context gives null, so callers can tell "public" from "not resolvable".
            if (IsPublic(ownerID))
                return GetOwnerName((RoleAssignment)null);
            if (ctx != null)
                return GetOwnerName(GetOwner(ownerID, ctx));
            return null;
        }

        /// <summary>For zombies, the owner is looked up by its ID in the given context (if any).</summary>
        public static string GetOwnerName(BaseOwnedEntity entity, EntityContext ctx = null)
        {
            // Null or public entities give an empty string.
            if (entity == null || !entity.IsOwnedPrivate())
                return GetOwnerName((RoleAssignment)null);

            RoleAssignment owner = null;
            if (!entity.IsZombie())
            {
                owner = entity.GetMyOwner<RoleAssignment>();
            }
            else if (ctx != null)
            {
                // A zombie's owner is found by its stored MyOwner_ID. If the entity is a zombie
                // and no context is given, the owner stays null and the name is empty.
                owner = GetOwner(entity.MyOwner_ID, ctx);
            }
            return GetOwnerName(owner);
        }

        /// <summary>Standardize copying owner between both owned entities. Returns true if the copied owner is not public.</summary>
        public static bool TransferOwner(BaseOwnedEntity from, BaseOwnedEntity to, EntityContext ctx = null)
        {
            // from and to must not be null. A public source sets the target's owner to null and
            // RT_OwnerName to empty.
            var owner = from.GetMyOwner<RoleAssignment>(ctx);
            to.SetMyOwner(owner);
            to.RT_OwnerName = GetOwnerName(owner);
            return owner != null;
        }

        /// <summary>True if ownerID equals the owner specifier of the account (public for a null account)</summary>
        public static bool IsOwnerAccount(RoleAssignment account, long ownerID)
        {
            // A null account matches only NullID, so it is the owner of public entities.
            return ownerID == GetOwnerSpecifier(account);
        }

        /// <summary>True if entity's owner matches the account</summary>
        public static bool IsOwner(this RoleAssignment account, BaseOwnedEntity entity)
        {
            if (entity == null)
                return false;
            return IsOwnerAccount(account, entity.MyOwner_ID);
        }

        /// <summary>True if the entity is owned privately and its owner matches any of the accounts</summary>
        public static bool HasSuchOwner(this IEnumerable<RoleAssignment> accounts, BaseOwnedEntity entity)
        {
            if (entity == null || !entity.IsOwnedPrivate())
                return false;
            return HasSuchOwner(accounts, entity.MyOwner_ID);
        }

        /// <summary>True if ownerID matches any of the accounts</summary>
        public static bool HasSuchOwner(IEnumerable<RoleAssignment> accounts, long ownerID)
        {
            // Every account is checked as a team account before matching. Both loops enumerate
            // accounts, so a lazy sequence runs twice.
            foreach (var account in accounts)
                Log.ASR.DbgAssertFormat(WellKnownIDs.IsATEAMAccount(account), "Internal error: Non-team account in HasSuchOwner: {0}", account.ToStringD());
            return accounts.Any(account => IsOwnerAccount(account, ownerID));
        }

        public static bool PublicOrHasParentOwner(BaseOwnedEntity child, long parentOwner)
        {
            // A missing child or a public child always passes. A private child passes only when
            // its owner ID equals parentOwner.
            if (child == null || !child.IsOwnedPrivate())
                return true;

            if (child.MyOwner_ID == parentOwner)
                return true;
            return false;
        }

        public static bool PublicOrHasParentOwner(this BaseOwnedEntity child, BaseOwnedEntity parent)
        {
            if (parent == null)         // Something is wrong elsewhere
                return false;
            return PublicOrHasParentOwner(child, parent.MyOwner_ID);
        }

        public static bool PublicOrHasParentOwner<EntityType>(long childID, BaseOwnedEntity parent, EntityContext ctx = null) where EntityType : BaseOwnedEntity
        {
            // A zero child ID means no child and passes without a lookup.
            if (childID == 0)
                return true;

            // When ctx is null, parent must not be null, because its context is read here.
            ctx = ctx ?? parent.GetContext();
            // The assertion's result decides the outcome: with no context the check fails and
            // returns false.
            if (!Log.ASR.DbgAssertFormat(ctx != null, "Internal error: Can't check owner without ctx: {0} ({1})", BaseEntity.DbgString<EntityType>(childID), parent))
                return false;

            // A child ID that does not resolve gives null, which the overload called next treats
            // as passing.
            var child = ctx.GetEntity<EntityType>(childID);
            return PublicOrHasParentOwner(child, parent);
        }


        public static string DbgGetParentOwnerError<EntityType>(long childID, BaseOwnedEntity parent, EntityContext ctx = null) where EntityType : BaseOwnedEntity
        {
            // Returns the child's display name when it resolves, otherwise an empty string. It
            // does not re-check ownership.
            ctx = ctx ?? parent.GetContext();

            if (ctx != null)
            {
                var child = ctx.GetEntity<EntityType>(childID);
                if (child != null)
                    return child.DisplayName;
            }

            return string.Empty;
        }

        public static bool PublicOrHaveParentOwner(IEnumerable<BaseOwnedEntity> children, BaseOwnedEntity parent)
        {
            // All returns true for an empty sequence, so a parent with no children passes.
            return children.All(child => PublicOrHasParentOwner(child, parent));
        }

        public static string DbgGetParentOwnerError(this IEnumerable<BaseOwnedEntity> children, BaseOwnedEntity parent)
        {
            // Gives the display name of the first child that fails the owner check, or "" when
            // none fails.
            var wrong = children.Where(e => !PublicOrHasParentOwner(e, parent));
            var firstWrong = wrong.FirstOrDefault();
            if (firstWrong != null)
                return firstWrong.DisplayName;
            return "";
        }

        #endregion

        #region User Access

        public static bool SupportingAllowedActions(this RoleAssignment account)
        {
            // True for operator, end-user and team accounts, and false for any other account kind.
            bool isRestricted = WellKnownIDs.IsAnOPERATORAccount(account) || WellKnownIDs.IsAnENDUSERAccount(account) || WellKnownIDs.IsATEAMAccount(account);
            return isRestricted;
        }

        public static bool SupportingAllowedActions(IEnumerable<RoleAssignment> accounts)
        {
            // True only if every account is of one of those kinds. An empty sequence returns true.
            return !accounts.Any(a => !SupportingAllowedActions(a));
        }

        #endregion
    }
}
