using TorleLix.Common;

namespace TorleLix.Common
{
    public readonly struct RewardTypeLocalized
    {
        public readonly RewardType RewardType;

        public RewardTypeLocalized(RewardType rt)
            => this.RewardType = rt;
        /// <summary>
        /// Every reward kind except QuicksandGlass gets its name from the enum-based resource
        /// lookup, which falls back to the member name.
        /// </summary>
        public override string ToString()
        {
            if (RewardType == RewardType.QuicksandGlass)
                // The item is named QuickSandGlass in the data, but the client does not know that -
                // so the reward would be "QuickSandGlass" - but this thing is actually a sandglass ...
                return TorleLix.Properties.Resources.QuickSandGlass;
            else return RewardType.ToLocalizedString();
        }
    }
}
