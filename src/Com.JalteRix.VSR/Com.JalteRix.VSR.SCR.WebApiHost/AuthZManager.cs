/*
 * Builds a lookup from claim type and claim value to the role assignments that grant a role for
 * that claim, then answers lookups against it. The constructor fills the index once from the given
 * assignments. Each assignment can be filed under up to two claim pairs. Both dictionary levels
 * compare keys case-insensitively, and keys are trimmed on the way in and on lookup.
 */
using System.Linq.Expressions;
using System.Security.Claims;

namespace Com.JalteRix.VSR.SCR.WebApiHost {
    using Com.JalteRix.VSR.Base.ModelData;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    internal class AuthZManager {
        #region Properties and Fields

        /// <summary>
        /// Outer key is the trimmed claim type and inner key the trimmed claim value. For example,
        /// "Group"/" Admins " and "group"/"admins" land in the same list.
        /// </summary>
        Dictionary<string, Dictionary<string, List<RoleAssignment>>> _T =
            new Dictionary<string, Dictionary<string, List<RoleAssignment>>>(StringComparer.InvariantCultureIgnoreCase);

        #endregion

        #region Construction

        public AuthZManager(IEnumerable<RoleAssignment> assms) {
            _Initialize(assms);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null, not an empty list, when either key is unknown. The returned list is the
        /// index's own instance, so changes made by a caller show up in later lookups.
        /// </summary>
        public List<RoleAssignment> GetRoles(string type, string value) {
            var clmType = type.Trim();
            var clmValue = value.Trim();
            if (!_T.ContainsKey(clmType)) {
                return null;
            }
            var tt = _T[clmType];
            if (!tt.ContainsKey(clmValue)) {
                return null;
            }
            var vv = tt[clmValue];
            return vv;
        }

        /// <summary>
        /// ClaimType and ClaimType2 must be non-null, since Trim runs before the empty check. An
        /// assignment whose two pairs are equal is added to the same list twice. The returned count
        /// is ignored by the constructor.
        /// </summary>
        int _Initialize(IEnumerable<RoleAssignment> assms) {
            var count = 0;
            foreach (var assm in assms) {
                var claimType1 = assm.ClaimType.Trim();
                if (!string.IsNullOrEmpty(claimType1)) {
                    _AddClaim(claimType1, assm.ClaimValue.Trim(), assm);
                    count++;
                }
                var claimType2 = assm.ClaimType2.Trim();
                if (!string.IsNullOrEmpty(claimType2)) {
                    _AddClaim(claimType2, assm.ClaimValue2.Trim(), assm);
                    count++;
                }
            }
            return count;
        }

        void _AddClaim(string type, string value, RoleAssignment assm) {
            var tt = _GrantType(type);
            if (!tt.ContainsKey(value)) {
                tt[value] = new List<RoleAssignment>();
            }
            tt[value].Add(assm);
        }

        Dictionary<string, List<RoleAssignment>> _GrantType(string type) {
            if (!_T.ContainsKey(type)) {
                _T[type] = new Dictionary<string, List<RoleAssignment>>(StringComparer.InvariantCultureIgnoreCase);
            }
            return _T[type];
        }

        #endregion
    }


}
