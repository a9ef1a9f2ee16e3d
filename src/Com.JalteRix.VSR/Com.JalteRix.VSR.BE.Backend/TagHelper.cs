/*
 * Keeps an in-memory index of TagItem entities keyed by lowercased tag name, with case-insensitive
 * lookup, and offers lookup, get-or-create, rename and delete on top of it. _InitializeDict builds
 * the index from the EntityContext at construction and on Refresh, renaming or deleting stored
 * duplicates as it goes. New names are normalized by _toValidTagName before indexing. Refresh,
 * rename and delete run under the tag-item lock, while lookups and GrantTagItem rely only on the
 * concurrent dictionary. Tags with ID <= 0 cannot be renamed or deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;


namespace Com.JalteRix.VSR.BE.Backend
{
    public class TagHelper
    {
        public TagHelper(EntityContext ctx)
        {
            _Ctx = ctx;
            _InitializeDict();
        }
        public int Refresh()
        {
            using (LockerFactory.GetTagItemLocker(MethodBase.GetCurrentMethod().Name))
            {
                return _InitializeDict();
            }
        }
        /// <summary>
        /// Only trims the input and does not normalize it. So "my tag" misses a tag stored as
        /// "my_tag", while GrantTagItem would still find that tag through its normalized index.
        /// </summary>
        public TagItem GetTagOrNull(string tagname)
        {
            TagItem tag;
            string index = _toIndex(tagname.Trim());
            if (_TagsByName.TryGetValue(index, out tag))
                return tag;
            return null;
        }
        public IEnumerable<TagItem> GetExistingTags(IEnumerable<string> tagnames)
        {
            var tags = new List<TagItem>();
            foreach (string tagname in tagnames)
            {
                var tag = GetTagOrNull(tagname);
                if (tag != null) { tags.Add(tag); }
            }
            return tags;
        }
        public IEnumerable<TagItem> GetExistingTags(string LIST_tagNames)
        {
            var tagnames = IDList.FromDisplayList(LIST_tagNames);
            return GetExistingTags(tagnames);
        }
        /// <summary>
        /// For example, " My Tag " misses the lookup, becomes display name "My_Tag" and index
        /// "my_tag", and GetOrAdd returns the existing entry or creates and publishes a new tag.
        /// </summary>
        public TagItem GrantTagItem(string tagname)
        {
            TagItem tag = GetTagOrNull(tagname);
            if (tag != null)
                return tag;

            string display_name = _toValidTagName(tagname);
            string index = _toIndex(display_name);
            if (!string.IsNullOrWhiteSpace(index))
                return _TagsByName.GetOrAdd(index, s => TagItemFactory(_Ctx, display_name));

            // it is null, if taginput is empty or consists of forbidden chars only
            return null;
        }
        public IEnumerable<TagItem> GrantTagItems(IEnumerable<string> tagnames)
        {
            var tags = new List<TagItem>();
            foreach (string tagname in tagnames)
            {
                var tag = GrantTagItem(tagname);
                if (tag != null) { tags.Add(tag); }
            }
            return tags;
        }
        public IEnumerable<TagItem> GrantTagItems(string LIST_tagNames)
        {
            var tagnames = IDList.FromDisplayList(LIST_tagNames);
            return GrantTagItems(tagnames);
        }
        /// <summary>
        /// Removes the tag from the index and from the context. If either step fails, the whole
        /// index is rebuilt. Returns true when at least one step succeeded.
        /// </summary>
        public bool DeleteTagItem(TagItem tag)
        {
            if (tag.ID <= 0)
            {
                Log.ASR.DbgAssertFormat("Don't delete built-in tag: {0}", tag.ToStringD());
                return false;
            }
            using (var lk = LockerFactory.GetTagItemLocker(MethodBase.GetCurrentMethod().Name))
            {
                bool b1 = _tryRemoveTag(tag);
                int num = _Ctx.DeleteEntity(tag);
                if (!b1 || num == 0)
                    _InitializeDict(); //Re-init if anything planned got wrong, may take some seconds

                // one of these should be OK
                return (b1 || num > 0);
            }
        }
        /// <summary>
        /// Returns false for a built-in tag or a name that normalizes to blank. If the new name is
        /// already indexed, nothing changes and the result tells whether it is this same tag, so
        /// renaming "Foo" to "FOO" returns true but keeps "Foo".
        /// </summary>
        public bool ChangeTagName(TagItem tag, string newName)
        {
            if (tag.ID <= 0)
            {
                Log.ASR.DbgAssertFormat("Don't change name of built-in tag: {0}", tag.ToStringD());
                return false;
            }
            string valid_name = _toValidTagName(newName);
            string index = _toIndex(valid_name);
            if (string.IsNullOrWhiteSpace(index))
                return false;

            bool success = false;
            using (var lk = LockerFactory.GetTagItemLocker(MethodBase.GetCurrentMethod().Name))
            {
                TagItem tag2;
                if (_TagsByName.TryGetValue(index, out tag2))
                    return tag.Equals(tag2);

                // The old entry must be removed before DisplayName changes, because the index key
                // is derived from DisplayName.
                _tryRemoveTag(tag);
                tag.DisplayName = valid_name;
                success = _tryAddTag(tag);
            }
            return success;
        }

        //----------------STATIC
        #region Helper Functions
        static TagItem TagItemFactory(EntityContext ctx, string name)
        {
            // Each new tag is published as soon as it is created.
            var tag = ctx.CreatePrivateEntity<TagItem>();
            tag.DisplayName = name;
            tag.Publish();
            Log.ASR.DebugFormat("Creating new tag item: {0} ", tag.DbgStringDisplay());
            return tag;
        }
        #endregion

        //----------------PRIVATE
        #region PRIVATE
        char[] forbidden = new char[] { '_' };

        /// <summary>
        /// Trims the name, turns spaces, commas and semicolons into underscores, then strips
        /// leading underscores unless isBuiltIn is set. For example, "  _my tag,x " becomes
        /// "my_tag_x".
        /// </summary>
        string _toValidTagName(string name, bool isBuiltIn = false)
        {
            string newname = name.Trim();
            newname = newname.Replace(' ', '_');
            newname = newname.Replace(',', '_'); //Dont allow commas in names at all
            newname = newname.Replace(';', '_'); //Dont allow semicolons in names at all
            if (!isBuiltIn)
            {
                newname = newname.TrimStart(forbidden);
            }
            return newname;
        }
        /// <summary>
        /// Keys are lowercased, and the dictionary also uses a case-insensitive comparer.
        /// </summary>
        string _toIndex(string tagname)
        {
            return tagname.ToLowerInvariant();
        }

        /// <summary>
        /// Returns true only when an entry existed for this tag's name and belonged to this tag. On
        /// a mismatch, the other tag's entry has still been removed.
        /// </summary>
        bool _tryRemoveTag(TagItem tag)
        {
            TagItem tag2;
            string index = _toIndex(tag.DisplayName);
            bool b1 = _TagsByName.TryRemove(index, out tag2);
            if (b1 && tag2 != null && !(tag.Equals(tag2)))
            {
                Log.ASR.DbgAssertFormat("TagItem mismatch trying to remove tag {0}: removed tag {1}.", tag.DbgStringDisplay(), tag2.DbgStringDisplay());
                return false; //We assume TagsByName is broken!
            }
            //Remove successfully OR no tag registered at all
            return b1;
        }
        /// <summary>
        /// Returns false when the name is already taken. A duplicate under that key is logged as
        /// fatal.
        /// </summary>
        bool _tryAddTag(TagItem tag)
        {
            string index = _toIndex(tag.DisplayName);
            bool b1 = _TagsByName.TryAdd(index, tag);
            if (!b1)
            {
                TagItem tagx;
                if (_TagsByName.TryGetValue(index, out tagx))
                {
                    Log.ASR.ErrorFormat("FATAL: {0} is a duplicate of {1}", tag.DbgStringDisplay(), tagx.DbgStringDisplay());
                }
                Log.ASR.ErrorFormat("Failed to register {0} by name '{1}'", tag, index);
            }
            return b1;
        }
        /// <summary>
        /// Tags are added in ID order, so the lowest ID keeps a contested name. A later duplicate
        /// with ID &gt; 0 is renamed with "_n" appended, where n is the number of tags added so
        /// far, so "Foo" becomes "Foo_3" after three tags. If it still collides, or its ID is
        /// negative, it is deleted. Zombies and ID 0 are skipped. Returns the number of indexed
        /// tags.
        /// </summary>
        int _InitializeDict()
        {
            var rt = new ASRuntime();
            var dict = new ConcurrentDictionary<string, TagItem>(StringComparer.InvariantCultureIgnoreCase);

            var entities = _Ctx.GetEntities<TagItem>(false).OrderBy(t => t.ID);
            int n = 0;
            foreach (var tag in entities)
            {
                if (tag.IsZombie() || tag.ID == 0)
                {
                    Log.ASR.DbgAssertFormat("Invalid tag: {0}", tag.ToStringD());
                    continue;
                }
                if (dict.TryAdd(_toIndex(tag.DisplayName), tag))
                {
                    ++n;
                    continue;
                }

                //Assert if this happens at runtime 
                Log.ASR.DbgAssertFormat("Tag duplicate: {0}", tag.ToStringD());
                if (tag.ID > 0)
                {
                    tag.DisplayName = _toValidTagName($"{tag.DisplayName}_{n}");
                    if (dict.TryAdd(_toIndex(tag.DisplayName), tag))
                    {
                        ++n;
                        continue; //Mistakes of the past healed!
                    }
                }
                Log.ASR.DbgAssertFormat("Failed to add (renamed) {0} to _TagsByName - DELETING tag.", tag.ToStringD());
                _Ctx.DeleteEntity(tag);
            }

            // The new dictionary replaces the old one in a single assignment, so readers see
            // either the old index or the complete new one.
            _TagsByName = dict;
            Log.ASR.InfoFormat("TagsByName list initialized with {0} tags ({1}).", n, rt.Elapsed);
            return n;
        }

        //ctors
        EntityContext _Ctx;
        ConcurrentDictionary<string, TagItem> _TagsByName;

        #endregion

    }
}
