/*
 * Options for which pet gets fed: by level, index or list.
 */
namespace TorleLix.Common;

public enum PetFeedMode
{
    None, LowestLevel, HighestLevel, HighestIndex, PriorityList
}
