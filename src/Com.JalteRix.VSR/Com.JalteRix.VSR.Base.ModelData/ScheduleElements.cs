/*
 * Schedule modes with schedMODE_ aliases of the same values, and schedule feedback codes, where
 * only schOK is 0.
 */
namespace Com.JalteRix.VSR.Base.ModelData
{
    public enum ScheduleMode
    {
        modeDaily = 0,
        modeMinutes = 1,
        modeXMonth = 2,
        schedMODE_DAILY = modeDaily,
        schedMODE_MINUTES = modeMinutes,
        schedMODE_XMONTH = modeXMonth,
    }

    public enum ScheduleFeedback
    {
        schOK = 0,
        schOFFLic = 1,
        schOFFNone = 2,
        schOFFEnd = 3,
        schOFFOther = 4,
    }
}
