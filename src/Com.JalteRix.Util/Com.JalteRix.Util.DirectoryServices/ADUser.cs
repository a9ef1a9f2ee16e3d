/*
 * Wraps a user entry as an ADObject whose category is fixed to Person. The constructor reloads the
 * given-name, surname and account-name attributes into the property cache. It copies the first
 * value of each into FirstName, LastName and SAMAccountName, converts the binary objectSid into
 * its string form, and marks whether any child exists.
 */
using System;
using System.DirectoryServices;
using System.Security.Principal;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;

namespace Com.JalteRix.Util.DirectoryServices
{
  /// <summary>
  /// Represents a AD User.
  /// </summary>
  public class ADUser : ADObject, IUser
  {
    #region Member Access

    /// <summary>
    /// String form of the security identifier, as produced by SecurityIdentifier.Value; it stays
    /// null when the entry has no objectSid value.
    /// </summary>
    public string SID { get; internal set; }
    public string SAMAccountName { get; internal set; }
    public string LastName { get; internal set; }
    public string FirstName { get; internal set; }

    #endregion

    #region Member Public

    #endregion

    #region Member Private

    #endregion

    #region CTORs

    public ADUser(DirectoryEntry theEntry, CItem item)
      : base(theEntry.Path, theEntry.Name, ADCategory.Person, theEntry.Guid, theEntry.Properties, item)
    {
      var lADPropNameIdx = new[] { AD_PROP_GIVEN_NAME, AD_PROP_SUR_NAME, AD_PROP_SAM_ACCOUNT_NAME };

      Log.Util.DebugFormat("RefreshCache of '{0}'", theEntry.Path);
      // Refreshes just these three attributes. The SID constant is not in this list, so the SID is
      // read from whatever the cache already holds.
      theEntry.RefreshCache(lADPropNameIdx);

      if (theEntry.Properties[AD_PROP_GIVEN_NAME] != null)
      {
        var lenum = theEntry.Properties[AD_PROP_GIVEN_NAME].GetEnumerator();

        // Multi-valued attributes yield only their first value; a missing attribute leaves the
        // property null.
        if (lenum != null && lenum.MoveNext())
        {
          FirstName = lenum.Current.ToString();
        }
      }

      if (theEntry.Properties[AD_PROP_SUR_NAME] != null)
      {
        var lenum = theEntry.Properties[AD_PROP_SUR_NAME].GetEnumerator();

        if (lenum != null && lenum.MoveNext())
        {
          LastName = lenum.Current.ToString();
        }
      }

      if (theEntry.Properties[AD_PROP_SAM_ACCOUNT_NAME] != null)
      {
        var lenum = theEntry.Properties[AD_PROP_SAM_ACCOUNT_NAME].GetEnumerator();

        if (lenum != null && lenum.MoveNext())
        {
          SAMAccountName = lenum.Current.ToString();
        }
      }

      if (theEntry.Properties[AD_PROP_OBJECT_SID] != null)
      {
        var lenum = theEntry.Properties[AD_PROP_OBJECT_SID].GetEnumerator();

        if (lenum != null && lenum.MoveNext())
        {
          // Reads the binary SID starting at offset 0; Value then gives the text form such as
          // S-1-5-21-....
          var lsid = new SecurityIdentifier(lenum.Current as byte[], 0);

          if (lsid != null) SID = lsid.Value;
        }
      }

      if (theEntry.Children != null)
      {
        var lenum2 = theEntry.Children.GetEnumerator();

        if (lenum2 != null && lenum2.MoveNext())
        {
          HasChildren = true;
        }
      }
    }

    #endregion

    #region Procedures / Functions

    #endregion
  }
}
