/*
 * Collects the guild hydra's life, last battle and defeat times and five attributes from the
 * Guild, and this account's fights left and next free fight from the Account. The empty
 * constructor leaves everything at defaults, with Attributes empty.
 */
using TorleLix.Common;
using System;
using System.Collections.Generic;

namespace TorleLix.Remote.Data
{
    /// <summary>
    /// The guild pet's hydra, as much of it as the game sends.
    /// </summary>
    public class RemoteGuildHydra : RemoteBaseClass
    {
        public RemoteGuildHydra() : base("RemoteGuildHydra") { }

        public RemoteGuildHydra(Guild guild, Account account) : base("RemoteGuildHydra")
        {
            Life = guild.GuildPetHydraCurrentLife;
            MaxLife = guild.GuildPetHydraMaxLife;
            LastBattle = guild.GuildPetHydraLastBattle;
            LastDefeat = guild.GuildPetHydraLastDefeat;

            var skills = guild.GuildPetHydraSkills;
            // Copies exactly the five listed attributes into a new dictionary. The remote copy is
            // a separate object and never carries other entries of the guild's skill table.
            Attributes = new Dictionary<Skilltype, long>
            {
                [Skilltype.Strength] = skills[Skilltype.Strength],
                [Skilltype.Dexterity] = skills[Skilltype.Dexterity],
                [Skilltype.Intelligence] = skills[Skilltype.Intelligence],
                [Skilltype.Endurance] = skills[Skilltype.Endurance],
                [Skilltype.Luck] = skills[Skilltype.Luck]
            };

            // These two are read from the account, not the guild, so each account's view shows its
            // own fights.
            FightsLeft = account.GuildRemainingPetBattles;
            NextFreeFight = account.GuildNextFreePetBattle;
        }

        [DataMember(true)]
        public long Life { get; set; }
        [DataMember(true)]
        public long MaxLife { get; set; }
        [Comment("the hydra's attributes. Endurance is Constitution")]
        [DataMember(false)]
        public Dictionary<Skilltype, long> Attributes { get; set; } = new();
        [DataMember(true)]
        public DateTime LastBattle { get; set; }
        [DataMember(true)]
        public DateTime LastDefeat { get; set; }
        [Comment("hydra fights this account has left today")]
        [DataMember(true)]
        public int FightsLeft { get; set; }
        [DataMember(true)]
        public DateTime NextFreeFight { get; set; }
    }
}
