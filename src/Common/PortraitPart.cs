namespace TorleLix.Common;

/// <summary>
/// Portrait layers in drawing order (as CharacterImage builds them).
/// </summary>
public enum PortraitPart
{
    Class,
    Mouth,
    Beard,
    Nose,
    Eyes,
    Brows,
    Ears,
    Hair,
    Special,
    Special2
}
