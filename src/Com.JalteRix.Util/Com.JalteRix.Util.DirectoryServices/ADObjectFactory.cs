/*
 * Turns a DirectoryEntry into the matching ADObject subclass. CreateInstance loads only the
 * objectCategory attribute, maps its first value to an ADCategory through ADObject.GetCategory,
 * and picks a constructor by that category. It then sets HasChildren if at least one child can be
 * enumerated. Failures are logged; ADObject.ErrorExceptions decides whether they are rethrown or
 * the method returns what it has.
 */
using System;
using System.DirectoryServices;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;

namespace Com.JalteRix.Util.DirectoryServices
{
  public class ADObjectFactory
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

    internal static ADObject CreateInstance(DirectoryEntry entry, CItem item = null)
    {
      ADObject lobj = null;
      ADCategory lCategory = ADCategory.Unknown;

      try
      {
        Log.Util.DebugFormat("RefreshCache of '{0}'", entry.Path);
        // Only objectCategory is loaded into the property cache here; the subclass constructors
        // load any other attributes they read.
        entry.RefreshCache(new[] { "objectCategory" });

        // The objectCategory can contain several types. We only want the "main" type.
        // e.g.: CN=Person,CN=Schema,CN=Configuration,DC=MYBUSINESS,DC=COM for a user. 
        if (entry.Properties["objectCategory"] != null)
        {
          var lenum = entry.Properties["objectCategory"].GetEnumerator();

          if (lenum != null &&
              lenum.MoveNext())
          {
            // Only the first enumerated value is used; if there are no values, the category stays
            // Unknown.
            lCategory = ADObject.GetCategory(lenum.Current.ToString());
          }
        }

        switch (lCategory)
        {
          case ADCategory.OrganizationalUnit:
            lobj = new ADOu(entry, item);
            break;

          case ADCategory.Group:
            lobj = new ADGroup(entry, item);
            break;

          case ADCategory.Person:
            lobj = new ADUser(entry, item);
            break;

          case ADCategory.Computer:
            lobj = new ADComputer(entry, item);
            break;

          case ADCategory.ForeignSecurityPrincipal:
            lobj = new ADForeignSecurityPrincipal(entry, item);
            break;

          case ADCategory.BuiltinDomain:
          case ADCategory.Unknown:
          default:
            // BuiltinDomain, Unknown and every other unlisted category (Printer, Container,
            // Domain, Dummy) become a plain ADObject that keeps the resolved category.
            lobj = new ADObject(entry.Path, entry.Name, lCategory, entry.Guid, entry.Properties, item);
            break;
        }

        if (entry.Children != null)
        {
          var lenum2 = entry.Children.GetEnumerator();

          // A single MoveNext is enough to show that a child exists, so the children are never
          // fully walked.
          if (lenum2 != null && lenum2.MoveNext())
          {
            lobj.HasChildren = true;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Util.ErrorFormat(ex, "Failed to create a instance of '{0}' '{1}'.", entry.Name, entry.Path);
        // If the exception is not rethrown, the method returns null when the failure came before
        // construction, or a built object whose HasChildren was not set when it came later.
        if (ADObject.ErrorExceptions == true) throw;
      }

      if(lobj != null) Log.Util.DebugFormat("Created a instance of ({0}) '{1}'.", lobj.Category, lobj.AdsPath);
      return lobj;
    }

    #endregion
  }
}
