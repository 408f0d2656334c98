/*
 * Base for attributes that check a string setting value: each subclass names its check, gives a
 * default, implements Validate and may list restrictions keyed by the constants below.
 */
namespace TorleLix.Common;

public abstract class BaseValidationAttribute : Attribute
{
    public const string MIN_VALUE = "min";
    public const string MAX_VALUE = "max";
    public const string MAX_PRECISION = "precision";
    public const string VALUE_LIST = "valueList";
    public const string MULTIPLE_VALUES = "multipleValues";
    public const string Format = "format";
    public const string SEPARATOR = "separator";

    public abstract string DefaultValue { get; }

    public abstract string ValidationName { get; }

    /// <summary>
    /// Empty unless a subclass overrides it; keys are the constants above.
    /// </summary>
    public virtual Dictionary<string, object> ValidationRestrictions { get; } = [];

    public abstract bool Validate(string value);
}
