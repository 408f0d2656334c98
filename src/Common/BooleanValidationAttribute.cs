using System.ComponentModel;

namespace TorleLix.Common;

/// <summary>
/// Provides extra validation information for boolean constructor values. This attribute determines
/// the corresponding validator. The boolean constructor value should explain the default value.
/// </summary>
public class BooleanValidationAttribute : BaseValidationAttribute
{
    /// <summary>
    /// Provides extra validation information for boolean constructor values with the default value false. This attribute determines
    /// the corresponding validator.
    /// </summary>
    public BooleanValidationAttribute() : this(false) { }
    /// <summary>
    /// Provides extra validation information for boolean constructor values. This attribute determines
    /// the corresponding validator.
    /// </summary>
    /// <param name="defaultValue">The default value of this property.</param>
    public BooleanValidationAttribute(bool defaultValue)
    {
        _defaultValue = defaultValue;
    }

    /// <summary>
    /// Rendered as "1" or "0", the only strings Validate accepts, so the default always passes its
    /// own validation.
    /// </summary>
    private readonly bool _defaultValue;
    /// <summary>
    /// Returns the boolean default value in string.
    /// </summary>
    public override string DefaultValue => _defaultValue ? "1" : "0";
    /// <summary>
    /// Returns the name of the validation strategy.
    /// </summary>
    public override string ValidationName => "Boolean";
    /// <summary>
    /// Returns the boolean value restrictions.
    /// </summary>
    public override Dictionary<string, object> ValidationRestrictions => new()
    {
        { VALUE_LIST,
            new[]
            {
                "0", "1"
            }
        },
    };

    /// <summary>
    /// Type safety validation.
    /// </summary>
    /// <param name="value">The value which should be validated.</param>
    /// <returns>True, if the value is valid, otherwise false.</returns>
    public override bool Validate(string value)
    {
        if (value is null) return false;
        // Exact, case-sensitive match: "true", " 1" or "01" are rejected.
        return value is "0" or "1";
    }
}
