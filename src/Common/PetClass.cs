namespace TorleLix.Common;

/// <summary>Pet elements; pet k of an element has the index (value - 1) * 20 + k.</summary>
public enum PetClass
{
    None = 0,
    Shadow = 1, Light, Earth, Fire, Water
}
