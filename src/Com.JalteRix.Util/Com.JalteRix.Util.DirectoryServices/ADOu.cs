/*
 * Wraps an organizational-unit entry as an ADObject whose category is fixed to OrganizationalUnit,
 * and exposes the directory searches on the OU type through the IOU interface. The constructor
 * passes the entry's path, name, GUID and properties to the base class, then marks whether any
 * child exists. Each Find method hides the ADObject method of the same name with `new` and passes
 * its arguments straight to the base implementation. The overloads without a search string pass
 * string.Empty instead, so the base class decides what an empty search matches.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Com.JalteRix.Util.Windows;

namespace Com.JalteRix.Util.DirectoryServices
{
  /// <summary>
  /// Represents a AD Organizational Unit (OU).
  /// </summary>
  public class ADOu : ADObject, IOU
  {
    #region Member Access
    #endregion

    #region Member Public

    #endregion

    #region Member Private

    #endregion

    #region CTORs
    #endregion

    #region Procedures / Functions

    /// <summary>
    /// The category comes from this constructor, not from the entry, so any entry passed in is
    /// treated as an OU.
    /// </summary>
    public ADOu(DirectoryEntry theEntry, CItem item = null) : base(theEntry.Path, theEntry.Name, ADCategory.OrganizationalUnit, theEntry.Guid, theEntry.Properties, item)
    {
      if (theEntry.Children != null)
      {
        var lenum2 = theEntry.Children.GetEnumerator();

        // Stops after the first child; HasChildren stays at its base value when there are no
        // children.
        if (lenum2 != null && lenum2.MoveNext())
        {
          HasChildren = true;
        }
      }
    }

    public new Dictionary<string, IOU> FindOUs(ADSearchScope theScope)
    {
      // Sends an empty search and a limit of 0; what 0 means is decided by the base FindOUs.
      return base.FindOUs(string.Empty, theScope, 0);
    }

    public new System.Collections.Generic.Dictionary<string, IOU> FindOUs(string theSearch, ADSearchScope theScope, int limit = 0)
    {
      return base.FindOUs(theSearch, theScope, limit);
    }

    public new Dictionary<string, IOU> FindOUs(string theSearch, ADCategory theCategory, ADSearchScope theScope, int limit = 0)
    {
      return base.FindOUs(theSearch, theCategory, theScope, limit);
    }

    public new IOU FindOU(string theSearch, ADSearchScope theScope)
    {
      return base.FindOU(theSearch, theScope);
    }

    public new Dictionary<string, IGroup> FindGroups(ADSearchScope theScope, int limit = 0)
    {
      // Same as the string overload with an empty search; the limit is passed on unchanged.
      return base.FindGroups(string.Empty, theScope, limit);
    }

    public new System.Collections.Generic.Dictionary<string, IGroup> FindGroups(string theSearch, ADSearchScope theScope, int limit = 0)
    {
      return base.FindGroups(theSearch, theScope, limit);
    }

    public new System.Collections.Generic.Dictionary<string, IGroup> FindGroups(string theSearch, ADCategory theCategory, ADSearchScope theScope, int limit = 0)
    {
      return base.FindGroups(theSearch, theCategory, theScope, limit);
    }

    public new IGroup FindGroup(string theSearch, ADSearchScope theScope)
    {
      return base.FindGroup(theSearch, theScope);
    }

    public new Dictionary<string, IUser> FindUsers(string theSearch, ADSearchScope theScope, int limit = 0)
    {
      return base.FindUsers(theSearch, theScope, limit);
    }

    public new IUser FindUser(string theSearch, ADSearchScope theScope)
    {
      return base.FindUser(theSearch, theScope);
    }

    public new System.Collections.Generic.Dictionary<string, IComputer> FindComputers(string theSearch, ADSearchScope theScope, int limit = 0)
    {
      return base.FindComputers(theSearch, theScope, limit);
    }

    public new IComputer FindComputer(string theSearch, ADSearchScope theScope)
    {
      return base.FindComputer(theSearch, theScope);
    }

    public new Dictionary<string, IPrintQueue> FindPrinters(string theSearch, ADSearchScope theScope, int limit = 0)
    {
      return base.FindPrinters(theSearch, theScope, limit);
    }

    public new IPrintQueue FindPrinter(string theSearch, ADSearchScope theScope)
    {
      return base.FindPrinter(theSearch, theScope);
    }

    #endregion
  }
}
