/*
 * Checks the shape of a string listing remote users: entries are separated by "@@", and each must
 * hold exactly two "//" separators.
 */
using System;
using System.Collections.Generic;

namespace TorleLix.Common;

public class RemoteUserValidationAttribute : BaseValidationAttribute
{
    public override string DefaultValue => "";
    public override string ValidationName => "RemoteUserArray";

    // Liste der erlaubten Accounts ||, Benutzernamen //, ||, Passwort //
    public override Dictionary<string, object> ValidationRestrictions => new()
    {
        { Format, "<username>//<password>//<allowedAcc1>||<allowedAcc2>||<...>@@<nextUser>" }
    };

    public override bool Validate(string value)
    {
        // Empty entries are dropped, so an empty string passes. "a//b//c" splits into three parts
        // and is accepted, while "a//b" splits into two and fails. The "||" account list is not
        // inspected.
        var arr = value.Split(["@@"], StringSplitOptions.RemoveEmptyEntries);
        foreach (var a in arr)
        {
            if (a.Split(["//"], StringSplitOptions.None).Length != 3)
            {
                return false;
            }
        }

        return true;
    }
}
