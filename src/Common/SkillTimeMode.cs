/*
 * Three timing choices; Never, as value 0, is the type's default.
 */
namespace TorleLix.Common;

public enum SkillTimeMode
{
    Never,
    AfterEachQuest,
    BeforeCityGuard
}
