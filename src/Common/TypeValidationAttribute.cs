using System;
using System.Collections.Generic;
using System.Reflection;

namespace TorleLix.Common;

/// <summary>
/// Validates a string value against a given type.
/// </summary>
public class TypeValidationAttribute : BaseValidationAttribute
{
    private readonly bool _allowMultipleMentions;
    private readonly char _arraySeparator;

    private readonly ConstructorInfo? _constructorFromString;
    private readonly string? _defaultValue;
    private readonly Type _requiredType;

    /// <summary>
    /// Creates a validation attribute for a given type with the type's default value.
    /// </summary>
    /// <param name="requiredType">Type to restrict to</param>
    public TypeValidationAttribute(Type requiredType)
    {
        _requiredType = requiredType;
        // Value types get their default as a string, for example "0" for Int32 or "False" for
        // Boolean. Reference types get an empty default. This constructor looks up a string
        // constructor when the type has one and leaves multiple values off.
        _defaultValue = _requiredType.IsValueType ? Activator.CreateInstance(_requiredType)!.ToString() : "";
        _constructorFromString = _requiredType.GetConstructor([typeof(string)]);
    }

    /// <summary>
    /// Creates a validation attribute for a given type.
    /// </summary>
    /// <param name="requiredType">Type to restrict to</param>
    /// <param name="defaultValue">Default value for newly created settings</param>
    public TypeValidationAttribute(Type requiredType, string defaultValue)
        : this(requiredType, defaultValue, false, '\0') {}

    /// <summary>
    /// Creates a validation attribute for a given type.
    /// </summary>
    /// <param name="requiredType">Required type of the setting string</param>
    /// <param name="defaultValue">Default value for newly created settings</param>
    /// <param name="allowMultipleMentions">Whether multiple values are allowed</param>
    /// <param name="arraySeparator">Separator between mentioned values</param>
    public TypeValidationAttribute(Type requiredType, string defaultValue, bool allowMultipleMentions, char arraySeparator)
    {
        _requiredType = requiredType;
        _allowMultipleMentions = allowMultipleMentions;
        _defaultValue = defaultValue;
        _arraySeparator = arraySeparator;
        // When the type has a public constructor taking one string, validation uses it instead of
        // Convert.ChangeType.
        _constructorFromString = _requiredType.GetConstructor([typeof(string)]);
    }

    /// <summary>
    /// The default value for newly created settings.
    /// </summary>
    public override string? DefaultValue => _defaultValue;

    /// <inheritdoc />
    public override string ValidationName
    {
        get
        {
            if (_allowMultipleMentions)
            {
                // For example, Int32 with multiple values allowed is reported as "Int32Array".
                return $"{_requiredType.Name}Array";
            }

            return _requiredType.Name;
        }
    }

    /// <inheritdoc />
    public override Dictionary<string, object> ValidationRestrictions
        => new()
        {
            [MULTIPLE_VALUES] = _allowMultipleMentions, [SEPARATOR] = _arraySeparator
        };

    /// <summary>
    /// Callback that can be invoked to verify that a string value is valid.
    /// </summary>
    /// <param name="value">Value to verify</param>
    /// <returns>Whether verification was successfull</returns>
    public override bool Validate(string? value)
    {
        if (_allowMultipleMentions)
        {
            // Expects a non-null value. Every part must pass. With separator ',', "1,2,x" fails on
            // "x", and an empty value gives one empty part.
            foreach (var s in value!.Split(_arraySeparator))
            {
                if (!Validateinternal(s))
                {
                    return false;
                }
            }
            return true;
        }

        return Validateinternal(value!);
    }

    private bool Validateinternal(string value)
    {
        try
        {
            if (_constructorFromString != null)
            {
                // The constructed object is discarded; only whether the constructor throws
                // matters. Invoke wraps constructor exceptions in TargetInvocationException, which
                // the catch below also handles.
                _constructorFromString.Invoke([value]);
            }
            else
            {
                // Convert.ChangeType parses with the current culture, so a value like "1.5" for
                // Double can pass or fail depending on it.
                Convert.ChangeType(value, _requiredType);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
