/*
 * Translates an error text returned by the game server into the matching ResponseType value, or
 * null when the text is not recognised. Matching is an exact, case-sensitive switch on the whole
 * string. Extra whitespace, different casing or a longer message therefore falls through to null
 * instead of partially matching a case.
 */
namespace TorleLix.Common
{
    public static class ResponseTypeParser
    {
        /// <summary>
        /// Returns a nullable so callers can tell an unknown message apart from every known one. A
        /// null argument also reaches the default branch and yields null rather than throwing.
        /// </summary>
        public static ResponseType? FromErrMsg(string value)
        {
            switch (value)
            {
                // Not every mapped text is an error. This one yields NO_RESP_TYPE, and the
                // toilet-full text further down yields TOILET_FULL; neither value has the ERR_
                // prefix.
                case "no response":
                    return ResponseType.NO_RESP_TYPE;
                case "account not started":
                    return ResponseType.ERR_DEACTIVATED;
                case "not implemented":
                    return ResponseType.ERR_NOT_IMPLEMENTED;
                case "character exists":
                    return ResponseType.ERR_NAME_EXISTS;
                case "password too short":
                    return ResponseType.ERR_PASSWORD_TOO_SHORT;
                // Several texts that read alike map to separate values and must stay distinct.
                // This one and the private-message variant "send pm player not found" give
                // different results.
                case "player not found":
                    return ResponseType.ERR_LOGIN_FAILED_OR_PLAYERNOTFOUND;
                case "need more gold":
                    return ResponseType.ERR_TOO_EXPENSIVE_GOLD;
                case "wrong pass":
                    return ResponseType.ERR_WRONG_PASSWORD;
                case "mail is wrong":
                    return ResponseType.ERR_EMAIL_WRONG;
                case "mail not available":
                    return ResponseType.ERR_MAIL_EXISTS;
                case "group not found":
                    return ResponseType.ERR_GUILD_NOT_FOUND;
                case "this player is not in your group":
                    return ResponseType.ERR_GUILD_CHAT_NOT_MEMBER;
                case "groupname is not available":
                    return ResponseType.ERR_GUILD_NAME_REJECTED;
                case "valid email required":
                    return ResponseType.ERR_VALIDATE;
                case "need more adventurelust":
                    return ResponseType.ERR_NO_ENDURANCE;
                case "payment lock":
                    return ResponseType.ERR_LOCKED_PAYMENT;
                case "admin lock":
                    return ResponseType.ERR_LOCKED_ADMIN;
                case "cannot do this right now":
                    return ResponseType.ERR_TOO_SOON;
                // Two different inventory texts exist. This one gives ERR_INVENTORY_FULL, while
                // "need a free slot" gives ERR_INVENTORY_FULL_2.
                case "need free backpack slot":
                    return ResponseType.ERR_INVENTORY_FULL;
                // The attack texts split the same way. With the "target" prefix the result is
                // ERR_GUILD_ALREADY_UNDER_ATTACK; without it, the result is the _OLD value.
                case "target already under attack":
                    return ResponseType.ERR_GUILD_ALREADY_UNDER_ATTACK;
                case "sessionid invalid":
                    return ResponseType.ERR_SESSION_ID_EXPIRED;
                case "not 24 hours member":
                    return ResponseType.ERR_JOINED_TOO_RECENTLY;
                case "server not available":
                    return ResponseType.ERR_SERVER_DOWN;
                case "send pm level too low":
                    return ResponseType.ERR_MSG_LEVEL_TOO_LOW;
                case "already fought":
                    return ResponseType.ERR_PORTAL_FOUGHT_ALREADY;
                case "toilett is not full":
                    return ResponseType.ERR_TOILET_EMPTY;
                case "items cannot be flushed twice":
                    return ResponseType.ERR_TOILET_DROPTWICE;
                case "toilett is full":
                    return ResponseType.TOILET_FULL;
                case "send pm player not found":
                    return ResponseType.RECIPIENT_NOT_FOUND;
                case "login count too low":
                    return ResponseType.ERR_LOGIN_COUNT_TOO_LOW;
                // Differs from "group not found" above, which maps to ERR_GUILD_NOT_FOUND instead
                // of this guild-attack value.
                case "group does not exist":
                    return ResponseType.ERR_GUILD_ATTACK_NOT_FOUND;
                case "need a free slot":
                    return ResponseType.ERR_INVENTORY_FULL_2;
                case "password security is outdated":
                    return ResponseType.ERR_PASS_SEC_OUT;
                case "need more coins":
                    return ResponseType.ERR_TOO_EXPENSIVE_MUSH;
                case "3000 points":
                    return ResponseType.ERR_GUILD_ATTACK_3000_POINTS;
                // The trailing number is part of the literal, so "need higher building1" does not
                // match "need higher building12". Each numbered text needs its own case.
                case "need higher building1":
                    return ResponseType.ERR_NEED_HIGHER_MAIN_BUILDING;
                case "need higher building12":
                    return ResponseType.ERR_NEED_HIGHER_BEF_GUILD_BARRACK_MAGETOWER;
                case "need higher building7":
                    return ResponseType.ERR_NEED_HIGHER_GUILD;
                case "need higher building9":
                    return ResponseType.ERR_NEED_HIGHER_MAGETOWER;
                case "cannot build more then one building at once":
                    return ResponseType.ERR_NOT_MORE_THAN_ONE_BUILD;
                case "you can only fight once per day":
                    return ResponseType.ERR_ONLY_ONE_PORTALGUILDFIGHT;
                case "already under attack":
                    return ResponseType.ERR_GUILD_ALREADY_UNDER_ATTACK_OLD;
                case "dungeon level too high":
                    return ResponseType.ERR_GUILD_PORTAL_FINISHED;
                case "no more dismantle today":
                    return ResponseType.ERR_NO_MORE_DISMANTLE_TODAY;
                case "login only with sf account allowed":
                    return ResponseType.ERR_ONLY_SFACCOUNT_LOGIN;
                case "server has been merged":
                    return ResponseType.ERR_SERVER_HAS_BEEN_MERGED;
                // Any text not listed ends here. Callers must handle the null rather than assume a
                // ResponseType.
                default:
                    return null;
            }
        }
    }
}
