/*
 * Registers and removes the program's performance-monitor categories, adding each category call's
 * integer result into one return code for the caller.
 */
using Com.JalteRix.Util.Windows;

namespace Com.JalteRix.VSR.Base.PerfMonAndEvents
{
    public class PMInstaller
    {
        public static int Install()
        {
            // The total is the sum of the five category Install results, in the order listed.
            int liRC = 0;
            liRC = liRC + PerfMon._SCRStatusCategory.Install();
            liRC = liRC + PerfMon._SCRScriptingCategory.Install();
            liRC = liRC + PerfMon._SCRWebAPICategory.Install();
            liRC = liRC + PerfMon._SCRDatabaseCategory.Install();
            liRC = liRC + PerfMon._SCRConnectorsCategory.Install();
            return liRC;
        }

        public static int Uninstall()
        {
            int liRC = 0;
            // Four categories are deleted by literal name before the five category objects run
            // their own Uninstall, and every result is added into the returned sum.
            liRC = liRC + PerfmonCategory.DeleteCategory("SCRExecution");
            liRC = liRC + PerfmonCategory.DeleteCategory("SCRStatus");
            liRC = liRC + PerfmonCategory.DeleteCategory("SCRWebAPI");
            liRC = liRC + PerfmonCategory.DeleteCategory("SCRDatabase");
            liRC = liRC + PerfMon._SCRStatusCategory.Uninstall();
            liRC = liRC + PerfMon._SCRScriptingCategory.Uninstall();
            liRC = liRC + PerfMon._SCRWebAPICategory.Uninstall();
            liRC = liRC + PerfMon._SCRDatabaseCategory.Uninstall();
            liRC = liRC + PerfMon._SCRConnectorsCategory.Uninstall();
            return liRC;
        }
    }
}
