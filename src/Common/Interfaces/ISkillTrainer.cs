/*
 * Declares a single skill operation bounded by a double maxGoldUsage value.
 */
namespace TorleLix.Common.Interfaces
{
    public interface ISkillTrainer
    {
        void skill(double maxGoldUsage);
    }
}
