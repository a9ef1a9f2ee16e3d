/*
 * Business operations on targets for BLLayer, plus helpers. ChangeContainerTargets reconciles a
 * container's member targets with a requested ID list by creating and deleting MNContainerTarget
 * link entities under a lock obtained for that schema. CreateTargetO365 creates an owned,
 * published target. The nested Dehydrator copies owned entities into EntityInfo summaries,
 * optionally filtered by owner visibility. GetGuard chooses, per request, whether that filter
 * applies.
 */
namespace Com.JalteRix.VSR.SCR.BLServices {
    using Com.JalteRix.Util.Entities.Framework;
    using Com.JalteRix.Util.Logging;
    using Com.JalteRix.Util.Util;
    using Com.JalteRix.VSR.Base.ModelData;
    using Com.JalteRix.VSR.Base.Services;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Reflection;

    // BLLayer partial class - handling of target management operations and auxiliary utility methods
    public partial class BLLayer : EntitiesHandlerDelegate, IBLServices, ISystem, ISelectionMgr, ILicMgr, IActionMgr, IRoleMgr, ITargetMgr, IUserCredsMgr, IConnectorMgr, IEmailInServices, IDisposable {

        public bool ChangeContainerTargets(RequestInfo req, TargetContainer me, string IDLIST_Targets) {
            // Started here so the final log line reports the elapsed time of the whole operation.
            var rt = new ASRuntime();
            var comp = new BaseEntity.EntityComparer<TargetItem>();
            var targets = _GetElementsByID<TargetItem>(IDLIST_Targets, false).ToList();
            // Containers among the requested IDs are dropped, so this method never makes one
            // container a member of another.
            targets = targets.Where(tgt => !(tgt is TargetContainer)).ToList();

            // check targets based on user team constraints

            if (!ModelHelper.PublicOrHaveParentOwner(targets, me)) {
                // Throws when any requested target is neither public nor under the container's
                // parent owner, before any link is touched.
                _ThrowTeamDeniedReference("target", ModelHelper.DbgGetParentOwnerError(targets, me));
            }

            // Manage MN Containers - Contained Targets

            using (LockerFactory.GetMNLocker(MNContainerTarget.Schema, MethodBase.GetCurrentMethod().Name)) {
                // oldTgt holds the targets reached through the links and mnTgt the link entities
                // themselves; for a consistent container both have the same count.
                var oldTgt = me.GetMyContainedTargets();
                var mnTgt = ((TargetContainer)me).NavigateMN<MNContainerTarget>(TargetContainer.SchemaProperties.MyContainedTargets).ToList();
                var toMaybeDelete = new List<MNContainerTarget>();
                // check MN consistency
                if (oldTgt.Count() != mnTgt.Count()) {
                    // A count mismatch means some links point at missing targets; those links,
                    // found by a null GetToNBase, are queued for deletion and logged.
                    Log.ASR.DbgAssertFormat("{0}: MN mismatch - {1} referenced elements have {2} MN elements!", BaseEntity.DbgStringDisplay(me), oldTgt.Count(), mnTgt.Count());
                    // remove links to non-existing elements
                    toMaybeDelete = mnTgt.Where(item => item.GetToNBase() == null).ToList();
                    var idlist = toMaybeDelete.Select(r => r.ToN_ID).ToList();
                    if (toMaybeDelete.Count>0) {
                        Log.ASR.ErrorFormat("{0}: MN mismatch - deleting {1} empty MNContainerTarget instances for missing targets - IDs: {2}...", me, toMaybeDelete.Count, IDList.ToSerializedIDs(idlist));
                    }
                }
                // Set difference by the entity comparer. Example: old {A,B} and requested {B,C}
                // give existing {B}, add {C} and remove {A}, so totalAdd is 1, totalRemove is 1,
                // and the check 2 + 1 - 1 == 2 holds.
                var existing = oldTgt.Intersect(targets, comp);
                var add = targets.Except(existing, comp);
                var remove = oldTgt.Except(existing, comp);
                // Links to removed targets join the orphaned links collected above, so totalRemove
                // counts both.
                toMaybeDelete.AddRange(mnTgt.Where(mn => remove.Contains(mn.GetMyTarget(), comp)));
                var totalRemove = toMaybeDelete.Count();
                var totalAdd = add.Count();
                Log.ASR.DbgAssertFormat(oldTgt.Count() + totalAdd - totalRemove == targets.Count, "{0}: Target count mismatch - {1} existing elements plus {2} added minus {3} removed should not get {4} new elements", BaseEntity.DbgStringDisplay(me), oldTgt.Count(), totalAdd, totalRemove, targets.Count);

                // Returning here skips all writes and the info log when the requested set equals
                // the current one.
                if (totalRemove + totalAdd == 0) { // nothing changed
                    return false;
                }

                if (totalAdd > 0) {
                    Log.ASR.DebugFormat("{0}: Creating {1} new MNContainerTarget instances for targets [{2}]...", me, totalAdd, IDList.ToSerializedIDs(add, true));
                }
                foreach (var tg in add) {
                    // Each new link is created privately, wired to both the target and the
                    // container, and only then published.
                    var mn = GetCtx().CreatePrivateEntity<MNContainerTarget>();
                    mn.SetMyTarget(tg);
                    mn.SetMyContainer(me);
                    mn.Publish();
                }
                if (totalRemove > 0) {
                    Log.ASR.DebugFormat("{0}: Deleting {1} old MNContainerTarget instances for targets [{2}]...", me, totalRemove, IDList.ToSerializedIDs(remove, true));
                }
                foreach (var mn in toMaybeDelete) {
                    GetCtx().SafeDeleteEntity(mn);
                }
                Log.ASR.InfoFormat("{0} assigned {1} targets ({2} added, {3} removed, {4}).", BaseEntity.DbgStringDisplay(me), targets.Count(), totalAdd, totalRemove, rt.Elapsed);
                // Always true at this point, since the zero case returned earlier.
                return (totalRemove + totalAdd) > 0;
            }
        }

        public TargetO365 CreateTargetO365(RequestInfo req, string DisplayName, long OwnerID, string Comment, IEnumerable<string> TagNames) {
            // The returned role, checked against the caller's roles for OwnerID, becomes the
            // entity's owner.
            var role = _CreationOwnerCheck(req.Roles, OwnerID);
            var ent = GetCtx().CreatePrivateEntity<TargetO365>();
            ent.SetMyOwner(role);
            // The second value is passed as an empty string for this target type.
            _SetTargetValues(ent, DisplayName, "", Comment, TagNames);
            ent.Owner = req.Owner;
            ent.Publish();
            return ent;
        }

        /// <summary>
        /// Matches SID-shaped strings: "S-", a number not starting with 0, then one or more
        /// dash-separated digit groups, such as S-1-5-21.
        /// </summary>
        static readonly string _SidPattern = @"^S\-[1-9]{1}[0-9]*(\-{1}[0-9]+)+$";

        // Average response times - for monitoring
        static AverageEMA _ADRspTimeAvg = new AverageEMA(0.3);
        /// <summary>
        /// Both averages are static, so each is shared by every BLLayer instance.
        /// </summary>
        static AverageEMA _LGRspTimeAvg = new AverageEMA(0.3);


        private static class Dehydrator {
            private static EntityInfo _Dehydrate<EntityType>(EntityContext dstctx, EntityType entity, string sourceHint = "")
                where EntityType : BaseOwnedEntity, IIDListTags
            {
                // The summary is created already published in dstctx and copies descriptive
                // fields, owner and tags, plus the source type and ID that trace it back to the
                // entity.
                var ei = dstctx.CreatePublishedEntity<EntityInfo>();
                ei.SourceHint = sourceHint;
                ei.SourceType = entity.VirtualSchema.ClassName;
                ei.SourceID = entity.ID;
                ei.Comment = entity.Comment;
                ei.Created = entity.Created;
                ei.DisplayName = entity.DisplayName;
                ei.LastChanged = entity.LastChanged;
                ei.MyOwner_ID = entity.MyOwner_ID;
                ei.RT_OwnerName = entity.RT_OwnerName;
                if (entity!=null) {
                    ei.IDLIST_Tags = entity.IDLIST_Tags;
                    ei.RT_LIST_TagNames = entity.RT_LIST_TagNames;
                }
                return ei;
            }

            internal static EntityInfo Dehydrate<EntityType>(RequestInfo guard, EntityContext dstctx, EntityType entity, string sourceHint = "")
                where EntityType : BaseOwnedEntity, IIDListTags
            {
                if (entity == null) {
                    return null;
                }
                // A null guard skips the visibility check; GetGuard returns null for members of
                // the entity's owning team.
                if (guard != null && !guard.Roles.IsOwnerVisible(entity)) {
                    return null;
                }
                return _Dehydrate(dstctx, entity, sourceHint);
            }

            internal static IEnumerable<EntityInfo> Dehydrate<EntityType>(RequestInfo guard, EntityContext dstctx, IEnumerable<EntityType> entities, string sourceHint = "")
                where EntityType : BaseOwnedEntity, IIDListTags
            {
                List<EntityInfo> lst = new List<EntityInfo>();
                if (guard != null) {
                    // With a guard, entities the caller's roles cannot see are filtered out before
                    // any summary is created.
                    entities = guard.Roles.FilterOwnerVisible<EntityType>(entities);
                }
                foreach (var entity in entities) {
                    var rsp = _Dehydrate(dstctx, entity, sourceHint);
                    if (rsp != null) {
                        lst.Add(rsp);
                    };
                }
                return lst;
            }

            internal static RequestInfo GetGuard(RequestInfo reqInfo, BaseOwnedEntity entity) {
                // Members of the entity's owning team get a null guard, which turns off
                // owner-visibility filtering in Dehydrate; any other caller gets their own request
                // back as the guard.
                if (!reqInfo.Roles.IsInOwningTeamOf(entity)) {
                    return reqInfo;
                }
                return null;
            }

        }

    }
}
