/*
 * Sorts mail into plain messages and combat mail.
 */
namespace TorleLix.Common;

public enum MailType
{
    Message,
    Combat
}
