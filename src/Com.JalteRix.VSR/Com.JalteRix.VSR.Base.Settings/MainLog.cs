/*
 * Sets up the shared Log from environment and INI settings through the single LogMgr.Instance.
 * Both entry points run _Initialize. If logging is disabled, it turns Log off and stops. Log type
 * 1 builds a file logger in the environment's log folder, taking retention, daily and tail options
 * from the INI. Any other type is cast to LoggerFactory.LoggerType. Log levels are applied last.
 * Any exception ends setup silently, so the steps after it, such as SetLogLevels, are skipped.
 */
using System;
using System.IO;

using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Log4net;
using Com.JalteRix.Util.INI;

namespace Com.JalteRix.VSR.Base.Settings
{
    public class LogMgr
    {
        private LogMgr()
        {
        }
        
        public void InitializeLogging(AppEnv env, IINI ini)
        {
            _Initialize(env, ini);
        }

        public void InitializeDailyLogging(AppEnv env, IINI ini, string basename)
        {
            // Forces daily files and a count of 2, so neither KeepLogs nor DailyLogs is read and
            // tailing stays off. An empty basename still falls back to LogFileTpl.
            _Initialize(env, ini, basename, true, 2);
        }

        private void _Initialize(AppEnv env, IINI ini, string basename="", bool isDaily=false, long maxcount=0)
        {
            try
            {
                if (env.IsLogEnabled() == false)
                {
                    Log.DisableLogging();
                    return;
                }
                long l = env.GetLogType();
                if (l == 1)
                {
                    if (string.IsNullOrEmpty(basename)) basename = AppStrings.LogFileTpl;
                    string logpath = Path.Combine(env.GetLogFolder(), basename);

                    if (maxcount == 0) maxcount = ini.GetLong(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.KeepLogs, AppStrings.LogFileCountDefault);
                    if (!isDaily) isDaily = ini.GetBool(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.DailyLogs, false);

                    var tail = !isDaily && (ini.GetBool(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.TailLog, false) || ini.GetBool(AppStrings.INI.General.Section, AppStrings.INI.Logging.TailLog, false));

                    LoggerFactory factory = new LoggerFactory(logpath, (int)maxcount, isDaily, tail);
                    Log.InitializeLogging(factory);

                    Log.ASR.InfoFormat("Logging to file: {0}", logpath);
                }
                else
                {
                    LoggerFactory factory = new LoggerFactory((LoggerFactory.LoggerType)(int)l);
                    Log.InitializeLogging(factory);

                    Log.ASR.InfoFormat("Logging to {0}", l);
                }

                env.SetLogLevels();
            }
            catch (Exception)
            {
                
            }
        }

        public static readonly LogMgr Instance = new LogMgr();
        
    }

}
