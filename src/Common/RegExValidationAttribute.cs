/*
 * Validation attribute that accepts a string when it matches a regular expression given at
 * construction, with an optional default value.
 */
using System.Text.RegularExpressions;

namespace TorleLix.Common;

public class RegExValidationAttribute : BaseValidationAttribute
{
    private readonly string _defaultString;
    private readonly string _pattern;

    public RegExValidationAttribute(string pRegexPattern, string pDefaultString = "")
    {
        _pattern = pRegexPattern;
        _defaultString = pDefaultString;
    }

    public override string DefaultValue => _defaultString;
    public override string ValidationName => "RegExValidation";

    public override bool Validate(string value)
    {
        // IsMatch looks for a match anywhere in the value unless the pattern uses anchors.
        return Regex.IsMatch(value, _pattern);
    }
}
