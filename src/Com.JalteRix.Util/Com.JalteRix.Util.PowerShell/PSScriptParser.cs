/*
 * Turns PowerShell source, from a file or a string, into ParseResult objects that describe its
 * parameters, parameter sets, output types and comment-based help. Each public entry point parses
 * with the PowerShell language parser (ParseFile or ParseInput), and LogParseErrors rejects any
 * parse error other than TypeNotFound by throwing. The syntax tree then goes to AnalyzeParamBlock
 * or AnalyzeFunction. Those walk parameters through AnalyzeParameterAst and its attribute helpers,
 * fill in default positions with SetParamOrder, and finally overlay help text. The only shared
 * state is the ParseResult and the parameter-set HashSet passed down each call chain; the class
 * keeps no fields of its own.
 */
using Com.JalteRix.Util.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Management.Automation.Language;
using System.Linq;
using Com.JalteRix.Util.Util;
namespace Com.JalteRix.Util.PowerShell
{
    /// <summary>
    /// ScriptParser implementation for PowerShell that reads scripts without running them. Every
    /// value is taken from the AST or from its source text, so an expression such as a variable or
    /// a call yields only its text, not its runtime value.
    /// </summary>
    public class PSScriptParser : ScriptParser
    {
        public PSScriptParser()
            : base()
        {
        }
        /// <summary>
        /// A missing file makes ParseFile return null, and AnalyzeParamBlock turns null into an
        /// empty ParseResult, so the caller still gets a result with only FilePath set. Errors are
        /// logged and rethrown unchanged.
        /// </summary>
        public override ParseResult AnalyzeScriptFile(string fileName)
        {
            try
            {
                ScriptBlockAst blockAst = ParseFile(fileName);

                ParseResult psParameters = AnalyzeParamBlock(blockAst);
                // A file with no param, begin or process block counts as a function script when
                // its end block holds at least one function definition.
                if (_isFunctionScript(blockAst))
                {
                    psParameters.IsFunctionScript = true;
                }
                psParameters.FilePath = fileName;

                return psParameters;
            }
            catch (Exception err)
            {
                Log.Util.ErrorFormat(err, "Error parsing script file '{0}'.", fileName);
                throw;
            }
        }

        /// <summary>
        /// Returns one ParseResult per top-level function definition, in source order. It is empty
        /// for a missing file or a file with no functions. Functions nested inside other statements
        /// are never reached, because only the direct end-block statements are examined.
        /// </summary>
        public List<ParseResult> AnalyzeFunctionScript(string fileName)
        {
            ASRuntime runtime = new ASRuntime();
            List<ParseResult> results = new List<ParseResult>();

            Log.Util.InfoFormat("Analyzing function script: {0}...", fileName);
            try
            {
                ScriptBlockAst blockAst = ParseFile(fileName);

                if (blockAst != null)
                {
                    if (blockAst.EndBlock != null && blockAst.EndBlock.Statements != null)
                    {
                        foreach (StatementAst statement in blockAst.EndBlock.Statements)
                        {
                            FunctionDefinitionAst func = statement as FunctionDefinitionAst;
                            // Anything other than a function definition at the top level is logged
                            // and skipped, not analysed.
                            if (func == null)
                            {
                                if (statement != null)
                                {
                                    Log.Util.WarnFormat("Ignoring non-function statement in function script: " + statement.GetType().Name);
                                }
                            }
                            else
                            {
                                // The function's own name becomes the ParseResult name, so each
                                // entry in the returned list can be told apart.
                                ParseResult psParameters = AnalyzeFunction(func, func.Name);
                                if (psParameters != null)
                                {
                                    results.Add(psParameters);
                                }
                            }
                        }
                    }
                } 
                return results;
            }
            catch (Exception err)
            {
                Log.Util.ErrorFormat(err, "Error parsing script file '{0}'.", fileName);
                throw;
            }
        }

        /// <summary>
        /// Analyses only the param block and help of the text. Unlike AnalyzeScriptFile, it sets
        /// neither FilePath nor IsFunctionScript.
        /// </summary>
        public override ParseResult AnalyzeScriptString(string scriptBlock)
        {
            try
            {
                ScriptBlockAst blockAst = ParseInput(scriptBlock);
                return AnalyzeParamBlock(blockAst);
            }
            catch (Exception err)
            {
                // Only the first 20 characters of the script go into the log message, so long
                // blocks do not flood it.
                Log.Util.ErrorFormat(err, "Error parsing script block '{0}'.",
                    scriptBlock.Length > 20 ? scriptBlock.Substring(0, 20) : scriptBlock);
                throw;
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the file does not exist. Every caller treats null
        /// as an empty script.
        /// </summary>
        private static ScriptBlockAst ParseFile(string scriptFile)
        {
            if (File.Exists(scriptFile))
            {
                Token[] psTokenList = null;
                ParseError[] psParseErrors = null;
                ScriptBlockAst psAst = Parser.ParseFile(scriptFile, out psTokenList, out psParseErrors);

                // This may throw, so a file with real syntax errors never gets past this point.
                LogParseErrors(psParseErrors, scriptFile);

                return psAst;
            }
            return null;
        }
        private static ScriptBlockAst ParseInput(string scriptBlock)
        {
            Token[] psTokenList = null;
            ParseError[] psParseErrors = null;
            ScriptBlockAst psAst = Parser.ParseInput(scriptBlock, out psTokenList, out psParseErrors);

            LogParseErrors(psParseErrors);

            return psAst;
        }

        /// <summary>
        /// Only errors whose ErrorId is TypeNotFound are tolerated, because an unknown type name
        /// does not stop the tree from being analysed. The count warning is logged first. The first
        /// error of any other kind then aborts with an exception carrying its id, line and message.
        /// The line is 0 when the error has no extent.
        /// </summary>
        private static void LogParseErrors(ParseError[] psParseErrors, string scriptFile = null)
        {
            if (psParseErrors != null && psParseErrors.Length > 0)
            {
                Log.Util.WarnFormat("{0} ParseErrors in script {1}:", psParseErrors.Length, string.IsNullOrEmpty(scriptFile) ? "block" : scriptFile);

                for (int i = 0; i < psParseErrors.Length; i++)
                {
                    if (!psParseErrors[i].ErrorId.Equals("TypeNotFound", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception(string.Format("PowerShell Parser: Error '{0}' on line {1}: {2}", 
                            psParseErrors[i].ErrorId, psParseErrors[i].Extent != null ? psParseErrors[i].Extent.StartLineNumber : 0, psParseErrors[i].Message));
                    }
                }
                // Reached only when every error was TypeNotFound. Only the first one is written
                // out in detail.
                Log.Util.WarnFormat("PowerShell Parser: Error '{0}' on line {1}: {2}",
                    psParseErrors[0].ErrorId, psParseErrors[0].Extent != null ? psParseErrors[0].Extent.StartLineNumber : 0,
                    psParseErrors[0].Message);
            }
        }

        /// <summary>
        /// Decides whether a parsed file is a library of functions rather than a parameterised
        /// script. Null, a param block, or a begin or process block all give false. When the end
        /// block has statements, the answer is true only if at least one is a
        /// FunctionDefinitionAst. When there is no end block, or it has no statement list, the
        /// result falls through to true.
        /// </summary>
        private bool _isFunctionScript(ScriptBlockAst ast)
        {
            if (ast == null)
            {
                return false;
            }
            if (ast.ParamBlock != null)
            {
                return false;
            }
            if (ast.BeginBlock != null || ast.ProcessBlock != null)
            {
                return false;
            }
            if (ast.EndBlock != null)
            {
                if (ast.EndBlock.Statements != null)
                {
                    Log.Util.DbgAssert(ast.Parent == null, "Unexpected Parent element in script?");
                    foreach (StatementAst stmt in ast.EndBlock.Statements)
                    {
                        if (stmt is FunctionDefinitionAst)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Public entry point for callers that already hold an AST node. Function definitions and
        /// script blocks are analysed. Null and any other node type give null.
        /// </summary>
        public static ParseResult AnalyzeAst(Ast ast, string name)
        {
            if (ast == null)
            {
                return null;
            }
            if (ast is FunctionDefinitionAst)
            {
                return AnalyzeFunction(ast as FunctionDefinitionAst, name);
            }
            if (ast is ScriptBlockAst)
            {
                return AnalyzeParamBlock(ast as ScriptBlockAst, name);
            }
            return null;
        }

        /// <summary>
        /// Combines both ways a function can declare parameters. It reads the param block inside
        /// the body through AnalyzeParamBlock, then the parenthesised list after the function name,
        /// adding both to the same ParseResult. The function's comment help is applied last, so its
        /// non-empty fields overwrite those found in the body's help.
        /// </summary>
        private static ParseResult AnalyzeFunction(FunctionDefinitionAst func, string name)
        {
            Log.Util.InfoFormat("Analyzing module/script function: {0}...", name);

            ParseResult psParameters = AnalyzeParamBlock(func.Body, name);

            if (func.Parameters != null)
            {
                // this is a new-style script function, use $function.
                HashSet<String> paramSets = new HashSet<String>(StringComparer.InvariantCultureIgnoreCase);

                // This calls SetParamOrder again. Body parameters already have a position by now,
                // so only the newly added unpositioned ones get numbers, and those follow after
                // the body's.
                GetParameterInfo(func.Parameters, psParameters, paramSets);

                // The sets found in the parenthesised list are merged with those already recorded
                // from the body, without regard to case, and the merged set replaces the list. For
                // example, body sets "A" and "a" plus new "B" end up as "A" and "B". When the new
                // list names no set, the body's list is left untouched.
                if (paramSets.Count > 0)
                {
                    foreach (string s in psParameters.ParameterSets)
                    {
                        paramSets.Add(s);
                    }
                    psParameters.ParameterSets.Clear();
                    psParameters.ParameterSets.AddRange(paramSets);
                }
            }

            CommentHelpInfo helpInfo = func.GetHelpContent();
            if (helpInfo != null)
            {
                AnalyzeCommentHelpInfo(helpInfo, psParameters);
            }
            return psParameters;
        }
        /// <summary>
        /// Builds a ParseResult from a script block's param block and comment help. Null input
        /// returns a result that has only the name. Parameters are read before the block's
        /// attributes, so the CmdletBinding default set is merged into the same case-insensitive
        /// set as the per-parameter sets.
        /// </summary>
        private static ParseResult AnalyzeParamBlock(ScriptBlockAst _Ast, string name = "")
        {
            ParseResult psParameters = new ParseResult(name);

            if (_Ast == null)
            {
                return psParameters;
            }

            if (_Ast.ParamBlock != null)
            {
                HashSet<String> paramSets = new HashSet<String>(StringComparer.InvariantCultureIgnoreCase);

                GetParameterInfo(_Ast.ParamBlock.Parameters, psParameters, paramSets);
                GetAttributeInfo(_Ast.ParamBlock.Attributes, psParameters, paramSets);

                if (paramSets.Count > 0)
                {
                    psParameters.ParameterSets.AddRange(paramSets);
                }
            }

            CommentHelpInfo helpInfo = _Ast.GetHelpContent();
            if (helpInfo != null)
            {
                AnalyzeCommentHelpInfo(helpInfo, psParameters);
            }
            return psParameters;
        }

        /// <summary>
        /// Reads two attributes of a param block. CmdletBinding supplies named arguments, and
        /// DefaultParameterSetName is also recorded as a parameter set. OutputType supplies
        /// positional type literals. Other attribute names are ignored.
        /// </summary>
        private static void GetAttributeInfo(ReadOnlyCollection<AttributeAst> attrs, ParseResult result, HashSet<String> paramSets)
        {
            foreach (AttributeAst attr in attrs)
            {
                string typeName = attr.TypeName.Name;
                foreach (NamedAttributeArgumentAst named in attr.NamedArguments)
                {
                    if (typeName.Equals("CmdletBinding", StringComparison.OrdinalIgnoreCase))
                    {
                        if (named.ArgumentName.Equals("DefaultParameterSetName", StringComparison.OrdinalIgnoreCase))
                        {
                            result.DefaultParameterSet = _AnalyzeArgumentString(named.Argument);
                            paramSets.Add(result.DefaultParameterSet);
                        }
                        else if (named.ArgumentName.Equals("HelpUri", StringComparison.OrdinalIgnoreCase))
                        {
                            result.Synopsis = _AnalyzeArgumentString(named.Argument);
                        }
                    }
                }
                foreach (ExpressionAst arg in attr.PositionalArguments)
                {
                    // Only type-literal arguments such as [System.String] are read. A quoted type
                    // name is a string constant, not a TypeExpressionAst, so it adds nothing.
                    if (typeName.Equals("OutputType", StringComparison.OrdinalIgnoreCase) && arg is TypeExpressionAst)
                    {
                        var typeExp = (((TypeExpressionAst)arg).TypeName) as TypeName;
                        if (typeExp != null)
                        {
                            char[] splitAt = new char[] { ',', ' ' };
                            // The full type name is split at commas and spaces, and empty pieces
                            // are dropped. For example, "System.String" yields the single entry
                            // "System.String".
                            string[] parms = typeExp.FullName.Split(splitAt, StringSplitOptions.RemoveEmptyEntries);

                            result.OutputTypes.AddRange(parms);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds each parameter under its name, collects every set it names into paramSets, and then
        /// numbers the parameters that still lack a position.
        /// </summary>
        private static void GetParameterInfo(ReadOnlyCollection<ParameterAst> parms, ParseResult result, HashSet<string> paramSets)
        {
            foreach (ParameterAst parm in parms)
            {
                AnalyzedParameter psParam = AnalyzeParameterAst(parm);

                result.Parameters.Add(psParam.ParameterName, psParam);

                foreach (string s in psParam.ForParameterSets)
                {
                    paramSets.Add(s);
                }
            }

            SetParamOrder(result);
        }

        /// <summary>
        /// Gives every parameter with a negative Order, meaning no Position was declared, a number
        /// after the highest Order present. For example, with Orders 0, 1, -1 and -1, the two
        /// unpositioned parameters get 2 and 3. When all are -1, the maximum is -1 and they become
        /// 0, 1 and so on. The numbers follow the enumeration order of Parameters. An empty
        /// collection is left alone, because First would otherwise throw.
        /// </summary>
        public static void SetParamOrder(ParseResult result)
        {
            if (result.Parameters.Count > 0)
            {
                // find max positioned param
                int maxPositionedParamIdx = result.Parameters.Values.OrderByDescending(v => v.Order).First().Order;

                // order unordered named params.
                result.Parameters.Where(item => item.Value.Order < 0).ToList().ForEach(item =>
                {
                    AnalyzedParameter psParam = item.Value;
                    psParam.Order = ++maxPositionedParamIdx;
                });
            }
        }

        /// <summary>
        /// Copies help fields only when they are non-empty, so missing sections never blank out
        /// values already set. A .PARAMETER text is used only for a parameter that exists in the
        /// result and has no description yet. Descriptions already taken from a HelpMessage are
        /// therefore kept.
        /// </summary>
        private static void AnalyzeCommentHelpInfo(CommentHelpInfo help, ParseResult psParameters)
        {
            if (help != null)
            {
                if (!string.IsNullOrEmpty(help.Description))
                {
                    psParameters.Description = help.Description;
                }
                if (!string.IsNullOrEmpty(help.Synopsis))
                {
                    psParameters.Synopsis = help.Synopsis;
                }
                if (!string.IsNullOrEmpty(help.Component))
                {
                    psParameters.Component = help.Component;
                }
                if (!string.IsNullOrEmpty(help.Notes))
                {
                    psParameters.Notes = help.Notes;
                }

                if (help.Parameters != null)
                {
                    foreach (string name in help.Parameters.Keys)
                    {
                        if (psParameters.Parameters.ContainsKey(name) &&
                            string.IsNullOrEmpty(psParameters.Parameters[name].Description) &&
                            !string.IsNullOrEmpty(help.Parameters[name]))
                        {
                            psParameters.Parameters[name].Description = help.Parameters[name];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order -1 marks "no position" until a Parameter attribute or SetParamOrder sets it. The
        /// parameter name is the variable name without the $ sign. Attributes are handled in source
        /// order on the same object, so flags set by an earlier attribute, such as Mandatory, are
        /// visible to later ones.
        /// </summary>
        private static AnalyzedParameter AnalyzeParameterAst(ParameterAst param)
        {
            AnalyzedParameter psParam = new AnalyzedParameter(string.Empty, string.Empty, -1, string.Empty);

            psParam.ParameterName = param.Name.VariablePath.UserPath;

            foreach (AttributeBaseAst attribBase in param.Attributes)
            {
                AttributeAst attrib = attribBase as AttributeAst;
                if (attrib != null)
                {
                    if (attrib.TypeName.Name.Equals("Parameter", StringComparison.OrdinalIgnoreCase))
                    {
                        _AnalyzeParamParameter(psParam, attrib);
                    }
                    else if (attrib.TypeName.Name.Equals("ValidateSet", StringComparison.OrdinalIgnoreCase))
                    {
                        _AnalyzeParamValidateSet(psParam, attrib);
                    }
                    else if (attrib.TypeName.Name.Equals("ValidatePattern", StringComparison.OrdinalIgnoreCase))
                    {
                        _AnalyzeParamValidatePattern(psParam, attrib);
                    }
                    else if (attrib.TypeName.Name.Equals("ValidateRange", StringComparison.OrdinalIgnoreCase))
                    {
                        _AnalyzeParamValidateRange(psParam, attrib);
                    }
                    else if (attrib.TypeName.Name.Equals("ValidateLength", StringComparison.OrdinalIgnoreCase))
                    {
                        _AnalyzeParamValidateLength(psParam, attrib);
                    }
                    else if (attrib.TypeName.Name.Equals("ValidateNotNull", StringComparison.OrdinalIgnoreCase))
                    {
                        // ValidateNotNull and ValidateNotNullOrEmpty share one handler, so both
                        // mark the parameter as mandatory.
                        _AnalyzeParamValidateNotNull(psParam, attrib);
                    }
                    else if (attrib.TypeName.Name.Equals("ValidateNotNullOrEmpty", StringComparison.OrdinalIgnoreCase))
                    {
                        _AnalyzeParamValidateNotNull(psParam, attrib);
                    }
                }
                TypeConstraintAst typeAttrib = attribBase as TypeConstraintAst;
                if (typeAttrib != null)
                {
                    if (typeAttrib.TypeName != null)
                    {
                        // The declared type literal is kept as written, such as "int".
                        psParam.Type = typeAttrib.TypeName.Name;
                    }
                }
            }

            // The resolved static type replaces it when known. For example, [int]$x ends up as
            // "Int32". An untyped parameter, whose static type is Object, keeps whatever the
            // constraint gave.
            if (param.StaticType != null && param.StaticType != typeof(Object))
            {
                psParam.Type = param.StaticType.Name;
            }

            if (param.DefaultValue != null)
            {
                // The default is stored as text, with the same unquoting as other arguments. Its
                // type name is recorded only when the parser knows a static type other than
                // Object, such as for a literal.
                string defVal = _AnalyzeArgumentString(param.DefaultValue);
                psParam.DefaultValue = defVal;
                if (param.DefaultValue.StaticType != null && param.DefaultValue.StaticType != typeof(Object))
                {
                    psParam.DefaultValueType = param.DefaultValue.StaticType.Name;
                }
            }

            // A mandatory parameter that belongs to sets but lists none as mandatory is treated as
            // mandatory in all of them. This covers Mandatory appearing after ParameterSetName,
            // and the list cleared by ValidateNotNull.
            if (psParam.Mandatory && psParam.ForParameterSets.Count > 0 && psParam.MandatoryForParamSets.Count == 0)
            {
                psParam.MandatoryForParamSets.AddRange(psParam.ForParameterSets);
            }

            return psParam;
        }

        /// <summary>
        /// Options is read only when the pattern is non-empty, so a pattern attribute without a
        /// usable first argument changes nothing.
        /// </summary>
        private static void _AnalyzeParamValidatePattern(AnalyzedParameter psParam, AttributeAst attrib)
        {
            string pattern = "";
            if (attrib.PositionalArguments.Count > 0)
            {
                pattern = _AnalyzeArgumentString(attrib.PositionalArguments[0]);
            }
            if (!string.IsNullOrEmpty(pattern))
            {
                psParam.ValidatePattern = pattern;
                foreach (NamedAttributeArgumentAst named in attrib.NamedArguments)
                {
                    if (named.ArgumentName.Equals("Options", StringComparison.OrdinalIgnoreCase))
                    {
                        psParam.ValidatePatternOptions = _AnalyzeArgumentInt32(named.Argument);
                    }
                }
            }
        }
        private static void _AnalyzeParamValidateNotNull(AnalyzedParameter psParam, AttributeAst attrib)
        {
            psParam.MandatoryForParamSets.Clear();
            psParam.Mandatory = true;
        }
        /// <summary>
        /// Both bounds must be present. Each becomes 0 when it is not an integer constant and its
        /// text does not parse as one. A pair of zeros is treated as no range, so ValidateRange(0,
        /// 0) is dropped.
        /// </summary>
        private static void _AnalyzeParamValidateRange(AnalyzedParameter psParam, AttributeAst attrib)
        {
            if (attrib.PositionalArguments.Count > 1)
            {
                int min = _AnalyzeArgumentInt32(attrib.PositionalArguments[0]);
                int max = _AnalyzeArgumentInt32(attrib.PositionalArguments[1]);

                if (min != 0 || max != 0)
                {
                    psParam.AddValidateRange(min, max);
                }
            }
        }

        /// <summary>
        /// The first two positional arguments are read as minimum and maximum, each converted as in
        /// _AnalyzeArgumentInt32.
        /// </summary>
        private static void _AnalyzeParamValidateLength(AnalyzedParameter psParam, AttributeAst attrib)
        {
            psParam.ValidateLengthMin = _AnalyzeArgumentInt32(attrib.PositionalArguments[0]);
            psParam.ValidateLengthMax = _AnalyzeArgumentInt32(attrib.PositionalArguments[1]);
        }

        /// <summary>
        /// Every positional argument becomes one allowed value as text. Values that come out empty
        /// are skipped. IgnoreCase defaults to the parameter's current setting when its value
        /// cannot be read.
        /// </summary>
        private static void _AnalyzeParamValidateSet(AnalyzedParameter psParam, AttributeAst attrib)
        {
            List<string> validateSetValues = new List<string>();

            foreach (ExpressionAst arg in attrib.PositionalArguments)
            {
                string val = _AnalyzeArgumentString(arg);
                if (!string.IsNullOrEmpty(val))
                {
                    validateSetValues.Add(val);
                }
            }

            psParam.SetValidateSet(validateSetValues);

            foreach (NamedAttributeArgumentAst named in attrib.NamedArguments)
            {
                if (named.ArgumentName.Equals("IgnoreCase", StringComparison.OrdinalIgnoreCase))
                {
                    psParam.ValidateIgnoreCase = _AnalyzeArgumentBool(named.Argument, psParam.ValidateIgnoreCase);
                }
            }
        }

        /// <summary>
        /// Named arguments are handled in the order written. ParameterSetName adds the set once,
        /// compared without regard to case. It also adds the set to the mandatory list, but only if
        /// Mandatory was already true at that point, whether from an earlier argument or from an
        /// earlier Parameter attribute.
        /// </summary>
        private static void _AnalyzeParamParameter(AnalyzedParameter psParam, AttributeAst attrib)
        {
            foreach (NamedAttributeArgumentAst named in attrib.NamedArguments)
            {
                if (named.ArgumentName.Equals("Mandatory", StringComparison.OrdinalIgnoreCase))
                {
                    psParam.Mandatory = _AnalyzeArgumentBool(named.Argument, psParam.Mandatory);
                }
                else if (named.ArgumentName.Equals("Position", StringComparison.OrdinalIgnoreCase))
                {
                    psParam.Order = _AnalyzeArgumentInt32(named.Argument, psParam.Order);
                }
                else if (named.ArgumentName.Equals("HelpMessage", StringComparison.OrdinalIgnoreCase))
                {
                    // A HelpMessage containing an asrdisplay(...) directive fills the display list
                    // instead of becoming the description. Other messages become the description,
                    // and an unreadable one keeps the previous description.
                    if (!AnalyzeArgumentASRDisplay(named.Argument as StringConstantExpressionAst, psParam.ASRDisplay))
                    {
                        psParam.Description = _AnalyzeArgumentString(named.Argument, psParam.Description);
                    }
                }
                else if (named.ArgumentName.Equals("ParameterSetName", StringComparison.OrdinalIgnoreCase))
                {
                    string paramSet = _AnalyzeArgumentString(named.Argument);
                    if (!string.IsNullOrEmpty(paramSet))
                    {
                        if (psParam.ForParameterSets.Contains(paramSet, StringComparer.InvariantCultureIgnoreCase) == false)
                        {
                            psParam.ForParameterSets.Add(paramSet);
                        }
                        if (psParam.Mandatory && psParam.MandatoryForParamSets.Contains(paramSet, StringComparer.InvariantCultureIgnoreCase) == false)
                        {
                            psParam.MandatoryForParamSets.Add(paramSet);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Integer constants are returned directly. Anything else falls back to parsing the source
        /// text, so text such as "-1" still yields -1. A quoted "2" or a double such as 1.5 does
        /// not parse and gives defaultValue.
        /// </summary>
        private static int _AnalyzeArgumentInt32(ExpressionAst exp, int defaultValue = 0)
        {
            ConstantExpressionAst constExp = exp as ConstantExpressionAst;
            if (constExp != null)
            {
                object val = constExp.Value;
                if (constExp.StaticType.Name.Equals("Int32"))
                {
                    return (int)val;
                }
                if (val.GetType() == typeof(int))
                {
                    return (int)val;
                }
                if (val is int)
                {
                    return (int)val;
                }
            }
            int result;
            if (int.TryParse(exp.Extent.Text, out result))
            {
                return result;
            }
            return defaultValue;
        }
        /// <summary>
        /// Constants give their value, so 5 becomes "5". Other expressions give their source text,
        /// trimmed and with one layer of enclosing double quotes, single quotes or square brackets
        /// removed. For example, [int] becomes "int" and "a$b" becomes a$b. Quote trimming strips
        /// every leading and trailing quote and space character, not just one pair. An empty result
        /// gives defaultValue, or an empty string.
        /// </summary>
        private static string _AnalyzeArgumentString(ExpressionAst exp, string defaultValue = "")
        {
            StringConstantExpressionAst strExp = exp as StringConstantExpressionAst;
            if (strExp != null)
            {
                return strExp.Value;
            }
            ConstantExpressionAst constExp = exp as ConstantExpressionAst;
            if (constExp != null)
            {
                return constExp.Value.ToString();
            }

            string val = exp.Extent.Text;
            if (!string.IsNullOrEmpty(val))
            {
                val = val.Trim();
                if (val.StartsWith("\"") && val.EndsWith("\""))
                {
                    char[] trimChars = new char[] { '"', ' ' };
                    val = val.Trim(trimChars);
                }
                if (val.StartsWith("'") && val.EndsWith("'"))
                {
                    char[] trimChars = new char[] { '\'', ' ' };
                    val = val.Trim(trimChars);
                }
                if (val.StartsWith("[") && val.EndsWith("]"))
                {
                    val = val.Substring(1, val.Length - 2).Trim();
                }
            }

            if (!string.IsNullOrEmpty(val))
            {
                return val;
            }
            if (!string.IsNullOrEmpty(defaultValue))
            {
                return defaultValue;
            }
            return string.Empty;
        }
        private static bool _AnalyzeArgumentBool(ExpressionAst exp, bool defaultValue = false)
        {
            // Attempt to support/mimic the way PowerShell converts non-boolean values to booleans
            UnaryExpressionAst unExp = exp as UnaryExpressionAst;
            if (unExp != null && unExp.Child != null)
            {
                switch (unExp.TokenKind)
                {
                    case TokenKind.Exclaim:
                    case TokenKind.Not:
                        // The inner value is read with the inverted default and then negated. An
                        // unreadable operand therefore still yields the caller's default:
                        // !(!default) is default.
                        return !_AnalyzeArgumentBool(unExp.Child, !defaultValue);
                }
            }
            VariableExpressionAst varExp = exp as VariableExpressionAst;
            // $true and $false are variables whose path parses as a boolean, such as "true". Any
            // other variable falls through to the text checks.
            if (varExp != null && varExp.VariablePath != null && Boolean.TryParse(varExp.VariablePath.UserPath, out bool varbool))
            {
                return varbool;
            }
            string val = exp.Extent.Text;
            // Parentheses, braces and spaces are stripped from both ends. As a result, "($true)"
            // and "{!$false}" are recognised as true. Anything else, including numbers, returns
            // defaultValue.
            val = val.Trim(new char[] { '(',')','{','}',' ' });
            if (val.Equals("$false", StringComparison.OrdinalIgnoreCase)) { return false; }
            if (val.Equals("!$true", StringComparison.OrdinalIgnoreCase)) { return false; }
            if (val.Equals("$true", StringComparison.OrdinalIgnoreCase)) { return true; }
            if (val.Equals("!$false", StringComparison.OrdinalIgnoreCase)) { return true; }

            return defaultValue;
        }
        /// <summary>
        /// Looks for "asrdisplay" in a string constant, case-insensitively, and returns false when
        /// it is absent. Otherwise it takes the text between the next '(' and the following ')',
        /// splits it at commas, trims spaces and single quotes, and appends each non-empty value.
        /// For example, "asrdisplay('Hidden', 'ReadOnly')" adds Hidden and ReadOnly. A missing ')'
        /// makes Substring throw, and that exception is logged and rethrown.
        /// </summary>
        private static bool AnalyzeArgumentASRDisplay(StringConstantExpressionAst ast, List<string> asrdisplay)
        {
            string val = ast != null ? ast.Value : "";
            int pos = val.IndexOf("asrdisplay", StringComparison.OrdinalIgnoreCase);
            if (pos < 0)
            {
                return false;
            }
            try
            {
                // The offset 10 is the length of "asrdisplay", so the search for '(' starts right
                // after the keyword.
                val = val.Substring(pos + 10);
                pos = val.IndexOf('(');
                val = val.Substring(pos + 1);
                pos = val.IndexOf(')');
                val = val.Substring(0, pos);
                string[] parts = val.Split(new char[] { ',' });
                foreach (string s in parts)
                {
                    val = s.Trim().Trim(new char[] { '\'' }).Trim();
                    if (!string.IsNullOrEmpty(val))
                    {
                        asrdisplay.Add(val);
                    }
                }
            }
            catch (Exception err)
            {
                Log.Util.ErrorFormat(err, "Error parsing ASRDisplay options near {0}, '{1}' ({2})", pos, val, ast.Value);
                throw;
            }
            return true;
        }
    }
}
