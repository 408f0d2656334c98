/*
 * Holds one game character's state (name, experience, rank, guild, potions, attributes, equipment)
 * and raises change notifications through the Trackable base, so bound views can refresh. Most
 * setters go through SetTrackedField, while a few hand-written setters cap their values or also
 * notify dependent properties such as ExperienceStr and the potion summaries. Fight values
 * (Health, weapons, crit multiplier, resistances) are computed from Equipment, attributes and
 * Gladiator each time they are read. UpdateWithOther copies another player's data into this
 * instance and resolves the guild through Server, and UpdateNonAccount gets that data by sending a
 * CharacterCommand from a random account. Equality and hashing use only Name and Server.
 */
using System.Numerics;
using JetBrains.Annotations;
using Newtonsoft.Json;

// Any field that gets updated using `this.SetTrackedField` will be tracked for changes. That
// means that any code updating these fields will need to be using the PropertyChanged event.

// ReSharper disable once CheckNamespace
namespace TorleLix.Common;

/// <summary>
/// Status data of the player.
/// This class implements INotifyPropertyChanged to allow other controls to react to data (View-)changes
/// </summary>
public class Player : Trackable, IEquippable, IFightable {
    /// <summary>
    /// Upper bound applied by the PortalDamageBonus setter, so any larger input is stored as 50.
    /// </summary>
    public const int MaxPortalDamageBonus = 50;
    /// <summary>
    /// Upper bound applied by the Gladiator setter; CritMultiplier grows by 0.11 per level up to
    /// this cap.
    /// </summary>
    public const int MaxGladiatorLevel = 15;
    /// <summary>
    /// MirrorProgress returns this value unchanged.
    /// </summary>
    public const int MaxMirrorProgress = 13;

    #region Fields

    string name;
    long experience;
    long experienceForNextLevel;
    bool isLoaded;

    ClassType @class;

    int level;

    int rank;

    long honor;

    int armor;

    Mount? mount;

    Guild? guild;

    string guildName;

    Potion? potion1;
    Potion? potion2;
    Potion? potion3;



    string description;

    int portalLifeBonus;

    int portalDamageBonus;

    int arenaXP;

    long damageBonusMin;

    long damageBonusMax;

    EnumMap<Skilltype, long> baseAttributes;

    EnumMap<Skilltype, long> bonusAttributes;

    EnumMap<Skilltype, double> attributePrices;

    EnumMap<Skilltype, long> petBonusAttributes;

    EnumMap<PetClass, double> petBoni;

    int gladiator;



    #endregion
    #region Constructors

    /// <summary>
    /// Starts the strings empty rather than null and creates every attribute map and the Equipment,
    /// so the summed attribute properties, Health and the weapon properties can be read before any
    /// update arrives.
    /// </summary>
    public Player(Server s) : base("Player") {
        name = "";
        guildName = "";
        description = "";

        Server = s;

        baseAttributes = new EnumMap<Skilltype, long>();
        bonusAttributes = new EnumMap<Skilltype, long>();
        attributePrices = new EnumMap<Skilltype, double>();
        petBonusAttributes = new EnumMap<Skilltype, long>();

        petBoni = new EnumMap<PetClass, double>(0);

        Equipment = new Equipment();
    }

    #endregion
    #region Properties

    public string Name {
        get => name;
        set => this.SetTrackedField(ref name, value);
    }

    #region Experience

    /// <summary>
    /// Written by hand so that ExperienceStr, which is built from this value, is notified as well.
    /// </summary>
    public long Experience {
        get => experience;
        set {
            if (experience == value) {
                return;
            }

            experience = value;
            NotifyPropertyChanged(nameof(Experience));
            NotifyPropertyChanged(nameof(ExperienceStr));
        }
    }

    /// <summary>
    /// Also notifies ExperienceStr, because its percentage divides by this value.
    /// </summary>
    public long ExperienceForNextLevel {
        get => experienceForNextLevel;
        set {
            if (experienceForNextLevel == value) {
                return;
            }

            experienceForNextLevel = value;
            NotifyPropertyChanged(nameof(ExperienceForNextLevel));
            NotifyPropertyChanged(nameof(ExperienceStr));
        }
    }

    /// <summary>
    /// The Experience this char has in the current lvl (percentage)
    /// </summary>
    public double ExperiencePercentage =>
        ExperienceForNextLevel <= 0 ? 0 : Math.Clamp(Experience / (double)ExperienceForNextLevel * 100d, 0, 100);

    /// <summary>
    /// Example: Experience 250 with ExperienceForNextLevel 1000 gives "25.00 %". A next-level value
    /// of 0 or below gives 0 instead of dividing by zero, and results stay within 0 to 100.
    /// </summary>
    public string ExperienceInPercent => $"{ExperiencePercentage:0.00} %";

    /// <summary>
    /// Empty only when both values are zero. Otherwise, for example, 1234 of 10000 reads "1,234
    /// (12%)", with the group separator taken from the current culture.
    /// </summary>
    public string ExperienceStr {
        get => Experience == 0 && ExperienceForNextLevel == 0
            ? ""
            : $"{Experience:N0} ({Math.Round(ExperiencePercentage, 0)}%)";
    }

    #endregion
    #region Additional Character Information

    [JsonIgnore]
    public string AlbumString {
        get {
            // A null Album and an Album whose Exists is false both show "-". Otherwise Progress is
            // shown with two decimals, so 45.678 becomes "45.68%".
            if (Album is not { Exists: true }) {
                return "-";
            }

            return Album.Progress.ToString("F2") + "%";
        }
    }

    /// <summary>
    /// Only this class or a subclass can set it. UpdateWithOther assigns it the first time and
    /// afterwards updates the same instance in place.
    /// </summary>
    public TorleLix.Commands.CharacterImage? Portrait { get; protected set; }

    /// <summary>
    /// The server's id of the character.
    /// </summary>
    public int PlayerID { get; set; }

    public virtual bool IsLoaded {
        get => isLoaded;
        set => this.SetTrackedField(ref isLoaded, value);
    }

    [JsonIgnore]
    public static bool HasMirror => true;

    /// <summary>
    /// Returns the maximum, so the mirror counts as complete for every player.
    /// </summary>
    [JsonIgnore]
    public static int MirrorProgress => MaxMirrorProgress; // Not implemented in the sf api yet

    public int Rank {
        get => rank;
        set => this.SetTrackedField(ref rank, value);
    }

    public long Honor {
        get => honor;
        set => this.SetTrackedField(ref honor, value);
    }

    public string ClassString => Class.ToLocalizedString();

    public Mount? Mount {
        get => mount;
        set => this.SetTrackedField(ref mount, value);
    }

    public Guild? Guild {
        get => guild;
        set => this.SetTrackedField(ref guild, value);
    }

    /// <summary>
    /// The name of the guild this character is in
    /// </summary>
    [JsonIgnore]
    public string GuildNameComputed => Guild?.Name ?? "";

    /// <summary>
    /// The guild this character is in
    /// </summary>
    public string GuildName {
        // Stored separately from Guild. UpdateWithOther copies it straight from the other player,
        // while GuildNameComputed reads it from the Guild object.
        get => guildName;
        set => this.SetTrackedField(ref guildName, value);
    }

    #region Potions

    public Potion? Potion1 {
        get => potion1;
        set {
            // Ignores an incoming potion whose Expires is the zero DateTime when the current slot
            // holds an unexpired potion of the same type and size. A reply without an expiry
            // therefore cannot wipe the known expiry of a potion that is still running.
            if (value is { Expires: { Ticks: 0 } } && potion1 is { Expires: { } } && potion1.Expires > DateTime.Now && potion1.PotionType == value.PotionType && potion1.PotionSize == value.PotionSize) {
                return;
            }

            // Equal values, by Potion's default equality, raise no notifications.
            if (EqualityComparer<Potion?>.Default.Equals(potion1, value)) {
                return;
            }

            potion1 = value;
            NotifyPropertyChanged(nameof(Potion1));
            // The potion summaries are notified by name, since any slot change can alter the count
            // and the days left.
            NotifyPropertyChanged("PotionCount");
            NotifyPropertyChanged("PotionDaysLeft");
        }
    }

    public Potion? Potion2 {
        get => potion2;
        set {
            // Same guard as Potion1, applied to the second slot.
            if (value is { Expires: { Ticks: 0 } } && potion2 is { Expires: { } } && potion2.Expires > DateTime.Now && potion2.PotionType == value.PotionType && potion2.PotionSize == value.PotionSize) {
                return;
            }

            if (EqualityComparer<Potion?>.Default.Equals(potion2, value)) {
                return;
            }

            potion2 = value;
            NotifyPropertyChanged(nameof(Potion2));
            NotifyPropertyChanged("PotionCount");
            NotifyPropertyChanged("PotionDaysLeft");
        }
    }

    public Potion? Potion3 {
        get => potion3;
        set {
            // Same guard as Potion1, applied to the third slot.
            if (value is { Expires: { Ticks: 0 } } && potion3 is { Expires: { } } && potion3.Expires > DateTime.Now && potion3.PotionType == value.PotionType && potion3.PotionSize == value.PotionSize) {
                return;
            }

            if (EqualityComparer<Potion?>.Default.Equals(potion3, value)) {
                return;
            }

            potion3 = value;
            NotifyPropertyChanged(nameof(Potion3));
            NotifyPropertyChanged("PotionCount");
            NotifyPropertyChanged("PotionDaysLeft");
        }
    }

    /// <summary>
    /// Builds a new three-element array in slot order on every read, with null for empty slots.
    /// HasEternalLifePotion and HasPotionEquipped both read through it.
    /// </summary>
    [JsonIgnore]
    public Potion?[] Potions => [Potion1, Potion2, Potion3];

    #endregion
    #region CommandList

    /// <summary>
    /// Gets or sets the <see cref="Scrapbook"/> for this <see cref="Player"/>.
    /// </summary>
    public Scrapbook? Album { get; set; }

    #endregion
    #region Bio-Daten

    public string Description {
        get {
            return description;
        }
        set => this.SetTrackedField(ref description, value);
    }

    public Server Server { get; set; }

    public int PortalLifeBonus {
        get => portalLifeBonus;
        set => this.SetTrackedField(ref portalLifeBonus, value);
    }

    public int PortalDamageBonus {
        get => portalDamageBonus;
        set {
            // Caps the value before comparing, so 70 stores 50 and a second 70 raises no
            // notification. Negative values pass through unchanged.
            value = Math.Min(MaxPortalDamageBonus, value);
            if (portalDamageBonus == value) {
                return;
            }

            portalDamageBonus = value;
            NotifyPropertyChanged(nameof(PortalDamageBonus));
        }
    }

    public int ArenaXP {
        get => arenaXP;
        set => this.SetTrackedField(ref arenaXP, value);
    }

    public RaceType Race { get; set; }

    #endregion
    #region Equipment

    public long MinDamageBase {
        get => damageBonusMin;
        set => this.SetTrackedField(ref damageBonusMin, value);
    }

    public long MaxDamageBase {
        get => damageBonusMax;
        set => this.SetTrackedField(ref damageBonusMax, value);
    }

    #endregion
    #region Attributes

    /// <summary>
    /// The (unbuffed) attributes of the character
    /// </summary>
    public EnumMap<Skilltype, long> BaseAttributes {
        get => baseAttributes;
        set => this.SetTrackedField(ref baseAttributes, value);
    }

    /// <summary>
    /// The bonus attributes of the character
    /// </summary>
    public EnumMap<Skilltype, long> BonusAttributes {
        get => bonusAttributes;
        set => this.SetTrackedField(ref bonusAttributes, value);
    }

    public EnumMap<Skilltype, double> AttributePrices {
        get => attributePrices;
        set => this.SetTrackedField(ref attributePrices, value);
    }

    public EnumMap<Skilltype, long> PetBonusAttributes {
        get => petBonusAttributes;
        set => this.SetTrackedField(ref petBonusAttributes, value);
    }

    public EnumMap<PetClass, double> PetBoni {
        get => petBoni;
        // A plain assignment, so replacing this map raises no change notification, unlike the
        // other attribute maps.
        set => petBoni = value;
    }

    #endregion
    #region Potion

    /// <summary>
    /// True when any slot holds an Eternal_Life potion. Health passes this flag to the health
    /// calculation.
    /// </summary>
    public bool HasEternalLifePotion =>
        Potions.Any(potion => potion?.PotionType == PotionType.Eternal_Life);

    #endregion
    #endregion
    #region Main Attributes

    public ClassType Class {
        get => @class;
        set => this.SetTrackedField(ref @class, value);
    }

    public int Level {
        get => level;
        set => this.SetTrackedField(ref level, value);
    }

    public int Armor {
        get => armor;
        set => this.SetTrackedField(ref armor, value);
    }

    #endregion
    #region Not Implemented Server Side

    public long Health {
        get {

            // Recomputed on every read from Class, Constitution, Level, the portal life bonus and
            // the total ExtraHitPoints rune bonus of the equipment.
            return FightSimulator.GetHealth(
                Class,
                Constitution,
                Level,
                PortalLifeBonus,
                Equipment.TotalRuneBonus(RuneType.ExtraHitPoints, true),
                HasEternalLifePotion,
                false
            );
        }
    }

    #endregion
    #region Implementation of IFightable

    public RawWeapon? FirstWeapon {
        get {
            // Only a Weapon in the weapon slot counts, so an empty slot or another item type gives
            // null. A missing rune becomes rune type 0 with value 0.
            if (Equipment[ItemEquipPos.Weapon] is not Weapon weapon) {
                return null;
            }

            return new RawWeapon {
                MinDmg = weapon.MinDmg,
                MaxDmg = weapon.MaxDmg,
                RuneType = (RuneType)(weapon.Rune?.RuneType ?? 0),
                RuneValue = weapon.Rune?.Value ?? 0
            };
        }
    }

    public RawWeapon? SecondWeapon {
        get {
            // Gives a second weapon only when the shield slot holds a Weapon item; any other item
            // there gives null.
            if (Equipment[ItemEquipPos.Shield] is not Weapon weapon) {
                return null;
            }

            return new RawWeapon {
                MinDmg = weapon.MinDmg,
                MaxDmg = weapon.MaxDmg,
                RuneType = (RuneType)(weapon.Rune?.RuneType ?? 0),
                RuneValue = weapon.Rune?.Value ?? 0
            };
        }
    }

    /// <summary>
    /// 1 when Equipment reports the ShadowOfTheCowboy enchantment, otherwise 0.
    /// </summary>
    public int Reaction => Equipment.HasEnchantment(Enchantment.ShadowOfTheCowboy) ? 1 : 0;

    public double CritMultiplier {
        get {
            // Example: with SwordOfVengeance and Gladiator 15 the multiplier is 2 + 0.05 + 15 ×
            // 0.11 = 3.7; with neither it is 2.
            var swordOfVengeanceBonus = Equipment.HasEnchantment(Enchantment.SwordOfVengeance) ? 0.05 : 0;
            return 2 + swordOfVengeanceBonus + Gladiator * 0.11;
        }
    }

    public int LightningResistance => Equipment.TotalRuneBonus(RuneType.LightningResistance, true);

    public int FireResistance => Equipment.TotalRuneBonus(RuneType.FireResistance, true);

    public int ColdResistance => Equipment.TotalRuneBonus(RuneType.ColdResistence, true);

    /// <summary>
    /// Exposes the capped portal damage bonus (at most 50) as a double.
    /// </summary>
    public double GuildPortal => PortalDamageBonus;

    public bool IsCompanion => false;

    #endregion
    #region Implementation of IEquippable

    /// <summary>
    /// Each total attribute is base plus bonus; PetBonusAttributes is not part of these sums.
    /// </summary>
    public long Strength => BaseAttributes[Skilltype.Strength] + BonusAttributes[Skilltype.Strength];

    public long Dexterity => BaseAttributes[Skilltype.Dexterity] + BonusAttributes[Skilltype.Dexterity];

    public long Intelligence => BaseAttributes[Skilltype.Intelligence] + BonusAttributes[Skilltype.Intelligence];

    /// <summary>
    /// Constitution reads the Endurance entries of both maps.
    /// </summary>
    public long Constitution => BaseAttributes[Skilltype.Endurance] + BonusAttributes[Skilltype.Endurance];

    public long Luck => BaseAttributes[Skilltype.Luck] + BonusAttributes[Skilltype.Luck];

    /// <summary>
    /// Sum of the five base-plus-bonus totals above.
    /// </summary>
    public long TotalSkills =>
        Strength +
        Dexterity +
        Intelligence +
        Constitution +
        Luck;

    public Equipment Equipment { get; set; }

    #endregion

    public int Gladiator {
        get => gladiator;
        set {
            // Caps at 15 before comparing, like PortalDamageBonus. Negative values are kept.
            value = Math.Min(MaxGladiatorLevel, value);
            if (gladiator == value) {
                return;
            }

            gladiator = value;
            NotifyPropertyChanged(nameof(Gladiator));
        }
    }

    #endregion
    #region Methods

    public override string ToString() {
        return Name;
    }

    /// <summary>
    /// Gets basic player information by querying a random account. If successful, the character
    /// information gets updated.
    /// </summary>
    public virtual void UpdateNonAccount() {
        // A null account from GetRandomAccount makes data null. An error reply or one without
        // OtherPlayer is ignored, and this player stays unchanged.
        var data = Server.GetRandomAccount(true)?.Send(new CharacterCommand(Name));
        if (data?.OtherPlayer != null && !data.IsError) {
            UpdateWithOther(data.OtherPlayer);
        }
    }

    /// <summary>
    /// Returns true when the guild resolved from other.GuildName differs from the current Guild,
    /// and false for a null other.
    /// </summary>
    public bool UpdateWithOther(OtherPlayer? other) {
        if (other == null) return false;
        var guildChanged = false;
        #region Main information

        if (Server != null) {
            // Guild is resolved by name through Server but is only filled when it is null. An
            // existing Guild object is kept even when the resolved one differs, and that
            // difference is reported through the return value.
            var otherGuild = Guild.GetOrFetchGuildByName(other.GuildName, Server, null);
            guildChanged = otherGuild != Guild;
            Guild ??= otherGuild;
        }

        // Each assignment goes through its setter, so unchanged values raise no notification and
        // PortalDamageBonus is capped.
        Name = other.Name;
        Experience = other.Experience;
        ExperienceForNextLevel = other.ExperienceForNextLevel;
        Rank = other.Rank;
        Honor = other.Honor;
        Class = other.Class;
        Level = other.Level;
        Mount = other.Mount;
        GuildName = other.GuildName;
        // A potion setter may keep an existing unexpired potion rather than take an incoming one
        // that has no expiry.
        Potion1 = other.Potion1;
        Potion2 = other.Potion2;
        Potion3 = other.Potion3;
        // Album and Server are taken only when this player has none, and Description only when the
        // other's is not empty. The fields around them are overwritten.
        Album ??= other.Album;
        if (!string.IsNullOrEmpty(other.Description)) {
            Description = other.Description;
        }
        Server ??= other.Server;
        PortalLifeBonus = other.PortalLifeBonus;
        PortalDamageBonus = other.PortalDamageBonus;
        Race = other.Race;
        // An existing Portrait is updated in place, so code holding that reference sees the new
        // image.
        if (other.Portrait is { } portrait) {
            if (Portrait is null) Portrait = portrait; else Portrait.Update(portrait);
        }
        #endregion
        #region Attributes, Items, Damage

        MinDamageBase = other.MinDamageBase;
        MaxDamageBase = other.MaxDamageBase;
        Armor = other.Armor;
        // Updates the current Equipment from the other's items instead of replacing it, so the
        // same Equipment instance stays in use.
        Equipment.Update(other.Equipment.Values);

        // An all-zero map counts as no data and does not overwrite values already known.
        if (other.BaseAttributes.Values.Any(a => a != 0)) {
            BaseAttributes = other.BaseAttributes;
        }

        if (other.BonusAttributes.Values.Any(a => a != 0)) {
            BonusAttributes = other.BonusAttributes;
        }
        #endregion

        return guildChanged;
    }

    /// <summary>
    /// Gets the potion (1-3) and the <see href="Potion"/> itself equipped in the player's inventory that matches the given <paramref name="cmpPotion"/>
    /// </summary>
    /// <param name="cmpPotion">The type to match</param>
    /// <returns>the potion number and potion itself, if equipped, otherwise (0, null)</returns>
    public (int number, Potion? potion) HasPotionEquipped(PotionType cmpPotion) =>
        Potions
           .Select((potion, index) => (index: index + 1, potion))
           .FirstOrDefault(x => x.potion?.PotionType == cmpPotion, (0, null));

    [PublicAPI]
    public override bool Equals(object? obj) {
        if (ReferenceEquals(this, obj)) {
            return true;
        }

        if (obj is not Player player) {
            return false;
        }

        // Players match on name and server only, so the same name on two servers gives two
        // different players.
        return Name == player.Name && Server == player.Server;
    }

    /// <summary>
    /// Combines the same two fields that Equals compares, which keeps hashing consistent with
    /// equality.
    /// </summary>
    public override int GetHashCode() {
        return HashCode.Combine(Name, Server);
    }
    #endregion
}
