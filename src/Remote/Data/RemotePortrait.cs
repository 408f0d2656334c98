/*
 * Copies the face parts of a CharacterImage into settable properties marked DataMember for the
 * remote interface. The two constructors give either an empty instance or one whose parts are read
 * from a portrait once, when it is built.
 */
using TorleLix.Commands;
using TorleLix.Common;

namespace TorleLix.Remote.Data;

/// <summary>
/// The face parts of a character portrait, as the game sends them.
/// </summary>
public class RemotePortrait : RemoteBaseClass
{
    /// <summary>
    /// Leaves every part at its type's default value.
    /// </summary>
    public RemotePortrait() : base(nameof(RemotePortrait)) { }

    /// <summary>
    /// Copies each of the fifteen parts one to one, with no checks or conversions.
    /// </summary>
    public RemotePortrait(CharacterImage portrait) : base(nameof(RemotePortrait))
    {
        Race = portrait.Race;
        Male = portrait.Male;
        Class = portrait.Class;
        Mouth = portrait.Mouth;
        Beard = portrait.Beard;
        Nose = portrait.Nose;
        Eyes = portrait.Eyes;
        Brows = portrait.Brows;
        Ears = portrait.Ears;
        Hair = portrait.Hair;
        HairColor = portrait.HairColor;
        Special = portrait.Special;
        Special2 = portrait.Special2;
        SpecialPortrait = portrait.SpecialPortrait;
        HornColor = portrait.HornColor;
    }

    [DataMember] public RaceType Race { get; set; }
    [DataMember] public bool Male { get; set; }
    [DataMember] public ClassType Class { get; set; }
    [DataMember] public int Mouth { get; set; }
    [DataMember] public int Beard { get; set; }
    [DataMember] public int Nose { get; set; }
    [DataMember] public int Eyes { get; set; }
    [DataMember] public int Brows { get; set; }
    [DataMember] public int Ears { get; set; }
    [DataMember] public int Hair { get; set; }
    [DataMember] public int HairColor { get; set; }
    [DataMember] public int Special { get; set; }
    [DataMember] public int Special2 { get; set; }
    [DataMember] public int SpecialPortrait { get; set; }
    [DataMember] public int HornColor { get; set; }
}
