/*
 * Validates a setting value as a mail address, where the empty string counts as valid so the
 * setting may stay blank.
 */
using System.Net.Mail;

namespace TorleLix.Common;

public class EmailValidationAttribute(string defaultEmail = "") : BaseValidationAttribute
{
    public override string DefaultValue => defaultEmail;
    public override string ValidationName => "MailAddress";

    public override bool Validate(string value)
    {
        if (value == "")
        {
            return true;
        }
        // TryCreate reports failure by return value instead of throwing, so malformed input simply
        // yields false.
        return MailAddress.TryCreate(value, out _);
    }
}
