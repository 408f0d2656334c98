/*
 * Validation attribute for settings whose value names an enum member or a comma-separated list of
 * members. The constructors take the enum type, one or more default values parsed into members,
 * and whether several values are allowed; when that flag is not passed, it follows whether the
 * enum carries FlagsAttribute. ValidationRestrictions publishes the member names, that flag and
 * the separator, and Validate checks that every comma-separated part parses as the enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TorleLix.Common;

public class EnumValidationAttribute : BaseValidationAttribute
{
    private readonly bool _allowMultipleMentions;
    private readonly Enum[] _defaultValues;
    private readonly Type _enumtype;

    /// <summary>
    /// The default 0 is parsed as a number, and Enum.Parse accepts numeric strings even without a
    /// matching member.
    /// </summary>
    public EnumValidationAttribute(Type enumType) : this(enumType, 0)
    {
    }

    public EnumValidationAttribute(Type enumType, object defaultValue) : this(enumType, defaultValue,
        enumType.GetCustomAttribute<FlagsAttribute>() != null)
    {
    }

    public EnumValidationAttribute(Type enumType, object defaultValue, bool allowMultipleMentions)
    {
        if (!enumType.IsEnum)
        {
            throw new ArgumentException(Enum.GetUnderlyingType(enumType).Name + " is not an enum", nameof(enumType));
        }
        _enumtype = enumType;
        _allowMultipleMentions = allowMultipleMentions;
        // The default goes through ToString and Enum.Parse, so it may be given either as a member
        // name or as a number.
        _defaultValues = [(Enum)Enum.Parse(_enumtype, defaultValue.ToString())];
    }

    public EnumValidationAttribute(Type enumType, int[] defaultValues, bool allowMultipleMentions)
    {
        if (!enumType.IsEnum)
        {
            throw new ArgumentException(Enum.GetUnderlyingType(enumType).Name + " is not an enum", nameof(enumType));
        }
        _enumtype = enumType;
        _allowMultipleMentions = allowMultipleMentions;
        _defaultValues = defaultValues.Select(i => (Enum)Enum.Parse(_enumtype, i.ToString())).ToArray();
    }

    public override string DefaultValue => _defaultValues.Join(',');

    /// <summary>
    /// A multi-value setting gets a separate name by appending "Array" to the enum type name.
    /// </summary>
    public override string ValidationName => _allowMultipleMentions
        ? $"{_enumtype.Name}Array"
        : _enumtype.Name;


    public override Dictionary<string, object> ValidationRestrictions
    {
        get
        {
            var vals = new List<string>();
            foreach (var value in Enum.GetValues(_enumtype))
            {
                // Names come out in the order Enum.GetValues returns them; interning makes
                // repeated reads share the same string instances.
                vals.Add(string.Intern(value.ToString()!));
            }
            return new Dictionary<string, object>
            {
                { VALUE_LIST, vals.ToArray() },
                { MULTIPLE_VALUES, _allowMultipleMentions },
                { SEPARATOR, ',' }
            };
        }
    }

    public override bool Validate(string value)
    {
        try
        {
            // Unlike the mail address check, a blank value is rejected here.
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            var values = value.Split(',');
            foreach (var singleEnum in values)
            {
                // Enum.Parse throws on a part it cannot parse, and the catch below turns that into
                // false.
                Enum.Parse(_enumtype, singleEnum);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
