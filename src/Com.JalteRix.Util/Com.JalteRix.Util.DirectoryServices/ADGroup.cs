/*
 * Wraps a directory group entry, reading its SID and sAMAccountName and flagging whether it has
 * children, and resolves the group's members into ADObject instances. The public GetMembers and
 * GetNestedMembers first walk the group's member attribute through GetGroupMembers, which looks up
 * each DN in the per-domain cache in mSearchHelpers and binds and creates the object only on a
 * miss. For paths containing USERS_BUILTIN they also query members through AccountManagement with
 * the remaining limit and merge both results by name. The thread-static visitedGroups set is
 * shared by one recursive walk and cleared by its outermost call. On failure each path logs,
 * rethrows when ErrorExceptions is set, and otherwise records the message with AddError and
 * returns what was collected so far.
 */
namespace Com.JalteRix.Util.DirectoryServices
{
    using Com.JalteRix.Util.Logging;
    using Com.JalteRix.Util.Util;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.DirectoryServices.AccountManagement;
    using System.Linq;
    using System.Security.Principal;

    /// <summary>
    /// Represents an Active Directory (AD) Group object.
    /// </summary>
    public class ADGroup
        : ADObject, IGroup
    {
        #region Properties

        /// <summary>
        /// Gets the SID.
        /// </summary>
        /// <value>
        /// The SID.
        /// </value>
        public string SID { get; internal set; }

        /// <summary>
        /// Gets the pre-Windows 2000 group name.
        /// </summary>
        /// <value>
        /// The pre-Windows 2000 group name.
        /// </value>
        public string SAMAccountName { get; internal set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the Com.JalteRix.Util.DirectoryServices.ADGroup class.
        /// </summary>
        /// <param name="theEntry">The directory entry.</param>
        /// <param name="item">The optional <see cref="Com.JalteRix.Util.Windows.CItem"/> instance.</param>
        public ADGroup(DirectoryEntry theEntry, Com.JalteRix.Util.Windows.CItem item = null)
            : base(theEntry.Path, theEntry.Name, ADCategory.Group,
                theEntry.Guid, theEntry.Properties, item)
        {
            // Get SID.
            if (theEntry.Properties[AD_PROP_OBJECT_SID] != null)
            {
                // Only the first objectSid value is read; SecurityIdentifier turns the binary SID
                // into its string form, such as S-1-5-21-...
                IEnumerator enumerator = theEntry.Properties[AD_PROP_OBJECT_SID].GetEnumerator();
                if (enumerator != null)
                {
                    if (enumerator.MoveNext())
                    {
                        this.SID = new SecurityIdentifier(enumerator.Current as byte[], 0).Value;
                    }
                }
            }

            // As with the SID, only the first sAMAccountName value is kept.
            if (theEntry.Properties[AD_PROP_SAM_ACCOUNT_NAME] != null)
            {
                IEnumerator enumerator = theEntry.Properties[AD_PROP_SAM_ACCOUNT_NAME].GetEnumerator();
                if (enumerator != null)
                {
                    if (enumerator.MoveNext())
                    {
                        this.SAMAccountName = enumerator.Current.ToString();
                    }
                }
            }

            // Check if we have children....
            if (theEntry.Children != null)
            {
                // Only the first child is requested, which is enough to decide HasChildren without
                // enumerating every child.
                IEnumerator enumerator = theEntry.Children.GetEnumerator();
                if (enumerator != null)
                {
                    if (enumerator.MoveNext())
                    {
                        this.HasChildren = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a group known only by its SID: the SID serves as path, name, SID and
        /// SAMAccountName, and the group is marked as having no children.
        /// </summary>
        internal ADGroup(string theSID, ADCategory theCategory, Guid ID, 
            PropertyCollection props, Com.JalteRix.Util.Windows.CItem item = null)
            : base(theSID, theSID, theCategory, ID, props, item)
        {
            this.SID = theSID;
            this.SAMAccountName = theSID;
            this.HasChildren = false;
        }
        #endregion Constructor

        #region Member Operations

        /// <summary>
        /// Gets <see cref="ADObject"/> members.
        /// </summary>
        /// <param name="theCategory">The member category or <see cref="ADCategory.Unknown"/> for all members.</param>
        /// <param name="limit">The maximum number of instances that should be resolved.</param>
        /// <returns>The list with members or empty.</returns>
        public Dictionary<string, ADObject> GetMembers(ADCategory theCategory, int limit = 1000)
        {
            Log.Util.DebugFormat("* Limit {0} '{1}' '{2}'.", limit, this.SID, this.AdsPath);
            Dictionary<string, ADObject> foundMembers = new Dictionary<string, ADObject>();
            // Direct members only (nested is false); the helper fills foundMembers in place.
            this.GetGroupMembers(false, theCategory, foundMembers, limit);

            // Now adjust search limit.
            limit -= foundMembers.Count;

            // Add handling for builtin Users group: Search all users (Users\Remote Desktop Users).
            if (StrHelper.Contains(this.AdsPath, USERS_BUILTIN, StringComparison.OrdinalIgnoreCase))
            {
                // The limit was reduced by the members already found, so a limit of 1000 with 40
                // direct members leaves 960 for this second query.
                var add = GetMembers(false, theCategory, limit);
                if ((add != null) && (add.Count > 0))
                {
                    // Union merges the two sets of pairs, and ToDictionary rebuilds the result
                    // keyed by member name.
                    foundMembers = foundMembers.Union(add).ToDictionary(d => d.Key, d => d.Value);
                }
            }

            return foundMembers;
        }

        /// <summary>
        /// Gets nested <see cref="ADObject"/> members.
        /// </summary>
        /// <param name="theCategory">The member category or <see cref="ADCategory.Unknown"/> for all members.</param>
        /// <param name="limit">The maximum number of instances that should be resolved.</param>
        /// <returns>The list with members or empty.</returns>
        public Dictionary<string, ADObject> GetNestedMembers(ADCategory theCategory, int limit = 1000)
        {
            Log.Util.DebugFormat("** Limit {0} '{1}' '{2}'.", limit, this.SID, this.AdsPath);
            Dictionary<string, ADObject> foundMembers = new Dictionary<string, ADObject>();
            // Same as GetMembers, but nested groups are followed in the member-attribute walk and
            // in the principal query below.
            this.GetGroupMembers(true, theCategory, foundMembers, limit);

            // Now adjust search limit.
            limit -= foundMembers.Count;

            // Add handling for builtin Users group: Search all users.
            if (StrHelper.Contains(this.AdsPath, USERS_BUILTIN, StringComparison.OrdinalIgnoreCase))
            {
                var add = GetMembers(true, theCategory, limit);
                if ((add != null) && (add.Count > 0))
                {
                    foundMembers = foundMembers.Union(add).ToDictionary(d => d.Key, d => d.Value);
                }
            }

            return foundMembers;
        }

        /// <summary>
        /// Per thread, so concurrent walks on different threads keep separate sets; null whenever
        /// no walk is running on that thread.
        /// </summary>
        [ThreadStatic]
        private static HashSet<string> visitedGroups;

        private Dictionary<string, ADObject> GetGroupMembers(bool nested, ADCategory theCategory,
            Dictionary<string, ADObject> items, int limit = 1000)
        {
            Log.Util.DebugFormat("**** Limit {0} '{1}' '{2}'.", limit, this.SID, this.AdsPath);
            // The first call of a walk finds the set null, creates it, and is the only call that
            // clears it again in the finally block.
            bool outermost = (visitedGroups == null);
            if (outermost)
            {
                visitedGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }
            // Marking this group first means a member chain leading back to it is not walked
            // again.
            visitedGroups.Add(this.AdsPath);
            try
            {
                using (DirectoryEntry BaseDirectoryEntry = ADObject.GetDirectoryEntry(this.AdsPath, this.CrItem))
                {
                    if (BaseDirectoryEntry.Properties[AD_PROP_MEMBER] != null)
                    {
                        Log.Util.DebugFormat("Limit: {0} BaseDirectoryEntry: '{1}' ...",
                           limit, BaseDirectoryEntry.Path);

                        IEnumerator enumerator = BaseDirectoryEntry.Properties[AD_PROP_MEMBER].GetEnumerator();
                        // The loop ends when the attribute values run out or the limit reaches
                        // zero. limit is passed by value, so a nested call's decrements do not
                        // lower this caller's remaining count; only the shared items dictionary
                        // carries results back.
                        while ((enumerator != null) && (enumerator.MoveNext()) && (limit > 0))
                        {
                            string foundChildDN = enumerator.Current as string;
                            // Members already resolved in this domain are taken from the DN cache
                            // instead of binding again.
                            ADObject child = ADObject.mSearchHelpers[Domain].GetObjectByDN(foundChildDN);
                            if (child == null)
                            {
                                // We can only bind using the LDAPPath.
                                string foundChildLDAPPath = NormalizeToAdsPath(foundChildDN);
                                // A DN such as CN=x,DC=y is turned into an LDAP path before
                                // binding.
                                using (DirectoryEntry dirEnt = ADObject.GetDirectoryEntry(foundChildLDAPPath, this.CrItem))
                                {
                                    try
                                    {
                                        // A member that cannot be created is logged and left null,
                                        // so it is skipped below.
                                        child = this.CreateObject(dirEnt, this.CrItem);
                                    }
                                    catch
                                    {
                                        Log.Util.ErrorFormat("Failed to resolve '{0}' LDAPPath: '{1}' Parent: '{2}' User: '{3}'", foundChildDN, foundChildLDAPPath,
                                            BaseDirectoryEntry.Path, (CrItem != null)? CrItem.UserName : "");
                                    }
                                }

                                // Remember for further searches.
                                if ((child != null) && ((theCategory == ADCategory.Unknown) || (theCategory == child.Category)))
                                {
                                    // Only objects that pass the category filter are cached, so
                                    // members of other categories are bound again on later
                                    // searches.
                                    ADObject.mSearchHelpers[Domain].AddObjectByDN(foundChildDN, child);
                                }
                            }

                            // items is keyed by Name, so of two members with the same name only
                            // the first is kept.
                            if ((child != null) && (!items.ContainsKey(child.Name)))
                            {
                                if ((theCategory == ADCategory.Unknown) || (theCategory == child.Category))
                                {
                                    items.Add(child.Name, child);
                                    limit--;
                                    Log.Util.DebugFormat("Found member - Limit: {0} Child: '{1}' Path: '{2}' Category: '{3}'",
                                       limit, child.Name, child.Path, child.Category);
                                }

                                // Recursion happens for any group member, even one excluded by the
                                // category filter; HashSet.Add returns false for a path already
                                // visited, which stops cycles and repeated walks.
                                if (nested && (child as ADGroup != null) && visitedGroups.Add(child.AdsPath))
                                {
                                    Log.Util.DebugFormat("Search nested - Limit: {0} in '{1}'", limit, child.Name);
                                    (child as ADGroup).GetGroupMembers(true, theCategory, items, limit);
                                }
                            }
                        }
                        // Also true when nested calls used up their own copy of the limit only if
                        // this level's count reached zero too.
                        if (limit <= 0)
                        {
                            Log.Util.InfoFormat("ADGroup '{0}' limit reached!", BaseDirectoryEntry.Name);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Util.ErrorFormat(ex, "ADGroup '{0}'.", this.SAMAccountName);
                if (ADObject.ErrorExceptions)
                {
                    throw;
                }

                // Without ErrorExceptions, the members collected before the failure are still
                // returned.
                ADObject.AddError(ex.Message.Replace(Environment.NewLine, " "));
                return items;
            }
            finally
            {
                // Clearing only at the outermost level keeps the set alive across the recursion,
                // including when an exception unwinds it.
                if (outermost)
                {
                    visitedGroups = null;
                }
            }
            return items;
        }

        /// <summary>
        /// Queries members through AccountManagement: the group is looked up by SAMAccountName in a
        /// PrincipalContext built from the domain name alone, without the CrItem credentials, and
        /// GetMembers(nested) returns direct or transitive members.
        /// </summary>
        private Dictionary<string, ADObject> GetMembers(bool nested, ADCategory theCategory, int limit=1000)
        {
            Log.Util.DebugFormat("*** Limit {0} '{1}' '{2}'.", limit, this.SID, this.AdsPath);
            Dictionary<string, ADObject> items = new Dictionary<string, ADObject>();
            try
            {
                PrincipalContext context = new PrincipalContext(ContextType.Domain, this.Domain);

                // Check records from Users.
                GroupPrincipal g = GroupPrincipal.FindByIdentity(context, IdentityType.SamAccountName, this.SAMAccountName);
                // Each member is checked against the limit before it is processed, so a limit of
                // zero or less returns an empty dictionary.
                foreach (Principal m in g.GetMembers(nested))
                {
                    if (limit <= 0)
                    {
                        break;
                    }

                    // The underlying DirectoryEntry of each member is disposed once that member
                    // has been converted.
                    using (DirectoryEntry child = (m.GetUnderlyingObject() as DirectoryEntry))
                    {
                        // A member whose path equals this group's path raises a debug assertion
                        // and is skipped.
                        if (!this.AdsPath.Equals(child.Path))
                        {
                            ADObject childObject = CreateObject(child, this.CrItem);
                            if (childObject != null)
                            {
                                // Members outside the requested category, or whose name is already
                                // present, do not count against the limit.
                                if (((theCategory == ADCategory.Unknown) || (theCategory == childObject.Category)) && !items.ContainsKey(childObject.Name))
                                {
                                    items.Add(childObject.Name, childObject);
                                    limit--;
                                    Log.Util.DebugFormat("Limit: {0} Child: '{1}' Path: '{2}' Category: '{3}'",
                                        limit, childObject.Name, childObject.Path, childObject.Category);
                                }
                            }
                        }
                        else
                        {
                            Log.Util.DbgAssert(false, "Cyclic group membership!");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Util.ErrorFormat(ex, "ADGroup '{0}'", this.SAMAccountName);
                if (ADObject.ErrorExceptions)
                {
                    throw;
                }

                // The message is flattened to one line before it is recorded, and the partial
                // items are returned.
                ADObject.AddError(ex.Message.Replace(Environment.NewLine, " "));
                return items;
            }

            if (limit <= 0)
            {
                Log.Util.InfoFormat("ADGroup '{0}' limit reached!", this.SAMAccountName);
            }

            return items;
        }
        #endregion
    }
}
