/*
 * Adds hand-written helpers to the partial ScriptParameter entity. They treat 0 as "unset" for the
 * range and length limits, narrow the range, and handle bit flags on the integer ASRDisplay field.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Com.JalteRix.Util.Framework;
using Com.JalteRix.Util.Entities.Framework;


namespace Com.JalteRix.VSR.Base.ModelData
{
  public partial class ScriptParameter
  {
    public bool HasValidateRange()
    {
      return ValidateRangeMin != 0 || ValidateRangeMax != 0;
    }

    public void AddValidateRange(int min, int max)
    {
      // The range only ever narrows. If no range is set yet, both bounds are taken as given; after
      // that, for example, 1..10 followed by 5..20 gives 5..10.
      bool first = !HasValidateRange();
      if (first || min > ValidateRangeMin)
        ValidateRangeMin = min;
      if (first || max < ValidateRangeMax)
        ValidateRangeMax = max;
    }


    public bool HasValidateLength()
    {
      return ValidateLengthMin != 0 || ValidateLengthMax != 0;
    }

    public bool HasASRDisplayFlag(ASRDisplayAttributes flag)
    {
      ASRDisplayAttributes flags = (ASRDisplayAttributes)ASRDisplay;
      return flags.HasFlag(flag);
    }

    public void AddASRDisplayFlag(ASRDisplayAttributes flag)
    {
      ASRDisplay_PROP |= (int)flag;
    }

    public void AddASRDisplayFromString(string flagvalue)
    {
      ASRDisplayAttributes val = ASRDisplayAttributes.None;
      // Parsing ignores case, and a name that does not parse leaves the flags unchanged.
      if (Enum.TryParse(flagvalue, true, out val))
        AddASRDisplayFlag(val);
    }
  }
}
