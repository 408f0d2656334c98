namespace TorleLix.Common;

/// <summary>Fight sign-up of a member; the values are the server codes.</summary>
public enum AttackState
{
    None = 0,
    Defense = 1,
    Fight = 10,
    Both = 11
}
