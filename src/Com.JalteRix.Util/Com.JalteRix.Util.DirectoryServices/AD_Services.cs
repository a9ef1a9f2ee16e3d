/*
 * Checks a user name and password against either the domain or the local machine account store,
 * picked by useMachine. Any exception during the check is logged as a warning and the result is
 * false, so a failed connection and a wrong password both return false.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.DirectoryServices
{
  public static class Services
  {
    public static bool ValidateUser(string id, string secret, bool useMachine)
    {
      bool lBool = false;

      ContextType lCtType = ContextType.Domain;

      if(useMachine == true)
      {
        lCtType = ContextType.Machine;
      }

      try
      {
        using(var ctx = new PrincipalContext(lCtType))
        {
          lBool = ctx.ValidateCredentials(id, secret);
        }
      }
      catch(Exception ex)
      {
        Log.Util.WarnFormat(ex, "Failed on {0} authentication for '{1}'", useMachine == true ? "Machine" : "Domain", id);
      }

      return lBool;
    }
  }
}
