/*
 * Parses program arguments against a set of named, typed parameters. The required order is: define
 * parameters, call Load once, then read values with the Get methods. Defining after Load, loading
 * twice or reading before Load each throws. Keys are matched without regard to case, and arguments
 * that are not defined keys are kept as plain values. Each parameter falls back to its default
 * when no value was given, and Parameter holds both the definition and the parsed value for one
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.JalteRix.Util.Util
{
	/// <summary>
	/// Command line
	/// </summary>
	public class CommandLine
	{
		bool _loaded;

		List<string> _Values = new List<string>();
		/// <summary>
		/// Keyed by parameter name ignoring case, so "-Out" and "-out" name the same parameter;
		/// defining the same key twice makes Dictionary.Add throw.
		/// </summary>
		IDictionary<string, Parameter> _Parameters = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);

		public void DefineStringParameter(string Key, string Description, string DefaultValue = null)
		{
			_defineParameter(Key, ParameterType.String, DefaultValue, Description);
		}

		public void DefineIntParameter(string Key, string Description, int? DefaultValue = null)
		{
			_defineParameter(Key, ParameterType.Int, DefaultValue, Description);
		}

		public void DefineBoolParameter(string Key, string Description, bool? DefaultValue = null)
		{
			_defineParameter(Key, ParameterType.Bool, DefaultValue, Description);
		}

		public void DefineEnumParameter(string Key, string Description, string[] EnumValues, string DefaultValue = null)
		{
			_defineEnumParameter(Key, ParameterType.Enum, EnumValues, DefaultValue, Description);
		}

		/// <summary>
		/// Builds a help text with two lines per parameter: the name padded to 10 columns and the
		/// type to 15, followed by the default, then the description indented on the next line.
		/// </summary>
		public string GetParameterDescription()
		{
			string s = "Parameters:" + Environment.NewLine;
			foreach (var param in _Parameters.Values)
			{
				string dval = param.GetDefaultValue();
				if (!string.IsNullOrEmpty(dval)) { dval = "Default: " + dval; }
				s += string.Format("  {0,-10} Type: {1,-15} {2}{3}",
				                   param.Name, param.Type, dval,
				                   Environment.NewLine);
				s += string.Format("             {0}{1}",
				                   param.Description, Environment.NewLine);
			}
			return s;
		}

		/// <summary>
		/// Analyze Args and load Parameters. Then, you can use Get<Value>(Key).
		/// </summary>
		/// <param name="Args">input from Main (command line)</param>
		public void Load(string[] Args)
		{
			if (_loaded)
			{
				throw new ArgumentException("Already loaded.");
			}

			// Example with -v defined as Bool and -n as Int: "-v in.txt -n 5" sets -v to true,
			// stores in.txt in Values and sets -n to 5.
			for (int i = 0; i < Args.Length; i++)
			{
				string key = Args[i];
				if (!_Parameters.ContainsKey(key))
				{
					_Values.Add(key);
				}
				else
				{
					switch (_Parameters[key].Type)
					{
					case ParameterType.Bool:
						// A bool flag takes no argument; its presence alone means true.
						_Parameters[key].Value = true;
						break;
					case ParameterType.Int:
						// Value-taking types consume the next argument even if it looks like a
						// key; when the key is the last argument nothing is set, and the default
						// applies later.
						if (i + 1 < Args.Length)
						{
							// Convert.ToInt32 throws on text that is not a number, which aborts
							// Load before _loaded is set.
							_Parameters[key].Value = Convert.ToInt32(Args[++i]);
						}
						break;
					case ParameterType.String:
						if (i + 1 < Args.Length)
						{
							_Parameters[key].Value = Args[++i].ToString().Trim();
						}
						break;
					case ParameterType.Enum:
						if (i + 1 < Args.Length)
						{
							string val = Args[++i].ToString().Trim();
							// An enum value must match one of the allowed strings exactly, case
							// included; otherwise it is consumed but ignored.
							if (_Parameters[key].EnumValues.Contains(val))
							{
								_Parameters[key].Value = val;
							}
						}
						break;
					}
				}
			}

			_loaded = true;
		}

		public string GetStringParameter(string Key)
		{
			return _getParameter(Key).GetStringValue();
		}

		public int GetIntParameter(string Key)
		{
			return _getParameter(Key).GetIntValue();
		}

		public bool GetBoolParameter(string Key)
		{
			return _getParameter(Key).GetBoolValue();
		}

		public string GetEnumParameter(string Key)
		{
			return _getParameter(Key).GetStringValue();
		}

		public string[] Values()
		{
			return _Values.ToArray();
		}

		void _defineParameter(string Key, ParameterType Type, object DefaultValue, string Description)
		{
			if (_loaded)
			{
				throw new ArgumentException("Not allowed after Load(args).");
			}
			_Parameters.Add(Key, new Parameter(Key, Type, DefaultValue, Description));
		}

		void _defineEnumParameter(string Key, ParameterType Type, string[] EnumValues, object DefaultValue, string Description)
		{
			if (_loaded)
			{
				throw new ArgumentException("Not allowed after Load(args).");
			}
			_Parameters.Add(Key, new Parameter(Key, Type, EnumValues, DefaultValue, Description));
		}

		Parameter _getParameter(string Key)
		{
			if (!_loaded)
			{
				throw new ArgumentException("Must Load(args) first.");
			}
			if (_Parameters[Key] != null)
			{
				return _Parameters[Key];
			}
			throw new ArgumentNullException(Key);
		}

		enum ParameterType
		{
			String, Bool, Int, Enum
		}

		class Parameter
		{
			internal string Name { get; private set; }
			internal List<string> EnumValues { get; private set; }
			internal string Description { get; private set; }

			internal ParameterType Type { get; private set; }
			/// <summary>
			/// Only the setter is visible outside Parameter; reads go through _getValue so the
			/// default fallback always applies.
			/// </summary>
			internal object Value { private get; set; }

			internal Parameter(string Name, ParameterType Type, object DefaultValue, string Description)
			{
				this.Name = Name;
				this.Type = Type;
				_DefaultValue = DefaultValue;
				this.Description = Description;
				this.EnumValues = new List<string>();
			}

			internal Parameter(string Name, ParameterType Type, string[] EnumValues, object DefaultValue, string Description)
												 : this(Name, Type, DefaultValue, Description)
			{
				this.EnumValues.AddRange(EnumValues);
			}

			/// <summary>
			/// An explicit value comes first, then the default; with neither, reading the parameter
			/// throws.
			/// </summary>
			object _getValue()
			{
				if (Value != null)
				{
					return Value;
				}
				if (_DefaultValue != null)
				{
					return _DefaultValue;
				}
				throw new ArgumentException(string.Format("Parameter '{0}' is NULL", Name));
			}

			object _DefaultValue { get; set; }
			internal string GetDefaultValue()
			{
				if (_DefaultValue == null) { return null; }

				string defaultvalue = _DefaultValue.ToString();
				// An empty string default is shown as '' so the help text still shows that a
				// default exists.
				if (Type == ParameterType.String && string.IsNullOrEmpty(defaultvalue))
				{
					defaultvalue = "''";
				}

				return defaultvalue;
			}

			internal string GetStringValue()
			{
				if (Type == ParameterType.String || Type == ParameterType.Enum)
				{
					return _getValue().ToString();
				}

				throw new ArgumentException(string.Format("Parameter '{0}' must be 'String' or 'Enum'", Name));
			}

			internal int GetIntValue()
			{
				if (Type == ParameterType.Int)
				{
					// The unboxing cast also works for defaults, since an int? default with a
					// value is stored boxed as int.
					return (int)_getValue();
				}

				throw new ArgumentException(string.Format("Parameter '{0}' must be 'Int'", Name));
			}

			internal bool GetBoolValue()
			{
				if (Type == ParameterType.Bool)
				{
					return (bool)_getValue();
				}

				throw new ArgumentException(string.Format("Parameter '{0}' must be 'Bool'", Name));
			}

			internal string GetEnumValues()
			{
				if (Type == ParameterType.Enum)
				{
					return string.Join(" | ", EnumValues.ToArray());
				}
				return null;
			}
		}
	}
}
