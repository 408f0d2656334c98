/*
 * Two validation attributes check config entry strings and report a default value and a validation
 * name. NoValidationAttribute accepts any value and gets its default by calling a method it looks
 * up by reflection. NumberValidationAttribute parses invariant-culture numbers, checks their range
 * and decimal count, and can split a list of numbers on a separator so that each part is checked
 * by the same single-value rule.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Attribute = System.Attribute;

namespace TorleLix.Common
{
	/// <summary>
	/// 	Used to validate config entries
	/// </summary>
	public class NoValidationAttribute : BaseValidationAttribute
	{
		/// <summary>
		/// Resolved once in the constructor and invoked again each time DefaultValue is read, so
		/// the default can change between reads.
		/// </summary>
		private readonly MethodInfo defaultCalculator;

		/// <summary>
		/// The type name must resolve and the method must be public, static and parameterless,
		/// because DefaultValue invokes it with a null target and no arguments.
		/// </summary>
		public NoValidationAttribute(string typename, string functionName)
		{
			Type type = Type.GetType(typename);
			defaultCalculator = type.GetMethod(functionName);
		}

		public override string DefaultValue => this.defaultCalculator.Invoke(null, Array.Empty<object>()).ToString();

		public override string ValidationName => "NONE";

		public override bool Validate(string value) => true;
	}

	/// <summary>
	/// 	Used to validate numbers
	/// </summary>
	public class NumberValidationAttribute : BaseValidationAttribute
	{
		#region Fields 

		private readonly bool _allowMultipleMentions;
		private readonly char _arraySeparator;
		private readonly string _defaultValue;
		private readonly double _max;
		private readonly double _min;
		private readonly int _precision;

		#endregion Fields 

		#region Constructors (2) 

		/// <summary>
		/// With only a range given, precision defaults to zero (whole numbers) and the default
		/// value is 0.
		/// </summary>
		public NumberValidationAttribute(double min, double max, int precision = 0)
			: this(min, max, precision, 0) { }

		public NumberValidationAttribute(double min, double max, int precision, double defaultValue,
										 bool allowMultipleMentions = false, char arraySeparator = '\0')
			: this(min, max, precision, new[] { defaultValue }, allowMultipleMentions, arraySeparator) { }
		public NumberValidationAttribute(double min, double max, int precision, double[] defaultValues,
										 bool allowMultipleMentions = false, char arraySeparator = '\0')
		{
			// Defaults are joined in invariant culture, with the array separator when multiple values are allowed.
			_defaultValue = string.Join(allowMultipleMentions ? arraySeparator.ToString() : ",", defaultValues
											  .Select(i => i.ToString(CultureInfo.InvariantCulture)));
			_min = min;
			_max = max;
			_precision = precision;
			_allowMultipleMentions = allowMultipleMentions;
			_arraySeparator = arraySeparator;
		}

		#endregion Constructors 

		#region Properties (4) 

		public override string DefaultValue => _defaultValue;

		public override string ValidationName => _allowMultipleMentions ? "DoubleArray" : "Double";

		/// <summary>
		/// A new dictionary is built on every read, and the separator entry is added only when
		/// multiple values are allowed.
		/// </summary>
		public override Dictionary<string, object> ValidationRestrictions
		{
			get
			{
				var vals = new Dictionary<string, object>
				{
					{ MIN_VALUE, _min },
					{ MAX_VALUE, _max },
					{ MAX_PRECISION, _precision },
					{ MULTIPLE_VALUES, _allowMultipleMentions },

				};
				if (_allowMultipleMentions)
				{
					vals.Add(SEPARATOR, _arraySeparator);
				}
				return vals;
			}
		}

		#endregion Properties 

		#region Methods (2) 

		// Public Methods (1) 

		public override bool Validate(string value)
		{
			// Each separated part must pass on its own, so "1;x" fails. An empty string splits
			// into one empty part, which fails to parse.
			if (_allowMultipleMentions)
			{
				foreach (var s in value.Split(_arraySeparator))
				{
					if (!ValidateInternal(s))
					{
						return false;
					}
				}
				return true;
			}

			return ValidateInternal(value);
		}
		// Private Methods (1) 

		private bool ValidateInternal(string value)
		{
			if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
			{
				return false;
			}
			if (d < _min || d > _max)
			{
				return false;
			}

			// The format writes at least one decimal, so 2.5 becomes "2.5" (one decimal),
			// and 3 becomes "3.0", trimmed to "3." (zero decimals).
			var t =
				d.ToString("0.0#################", CultureInfo.InvariantCulture)
				 .PadRight(19, '0') //18 is max precision here
				 .TrimEnd('0');
			// Takes the text from the decimal point onward and subtracts one for the point itself
			// to count decimals. For example, 2.25 with precision 1 gives ".25", which is 2
			// decimals, more than 1, so it is rejected. Negative precision is treated as zero
			// here.
			if (t[t.IndexOf(".", StringComparison.Ordinal)..].Length - 1 > Math.Max(_precision, 0))
			{
				return false;
			}

			if (_precision < 0 && d % (10 * _precision * -1) != 0)
			{
				return false;
			}

			return true;
		}

		#endregion Methods 
	}
}
