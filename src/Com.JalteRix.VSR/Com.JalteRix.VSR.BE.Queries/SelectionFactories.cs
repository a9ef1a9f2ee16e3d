/*
 * Declares a factory contract that grants a named SelectionChoice with a comment.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.Queries
{
    internal interface IChoiceFactory
    {
        SelectionChoice GrantChoice(string name, string comment);
    }
}
