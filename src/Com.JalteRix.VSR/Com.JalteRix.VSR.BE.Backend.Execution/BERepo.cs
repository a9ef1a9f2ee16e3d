/*
 * Declares only the ParamChoices contract, through which a named choice is set together with its
 * values and the texts to display for them.
 */
using Com.JalteRix.Util.Entities.CliParser;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using System.Collections.Generic;
using Exceptions = Com.JalteRix.Util.Entities.Framework.Exceptions;
using Com.JalteRix.VSR.BE.Backend.BeHandler;
using Com.JalteRix.Util.Entities.CliParser.Errors;
using System.Security;

namespace Com.JalteRix.VSR.BE.Backend.Execution
{
    public interface ParamChoices {
        void SetChoice(string choicename, IEnumerable<string> values, IEnumerable<string> displays);
    }
}
