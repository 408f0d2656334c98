/*
 * Nine values counted from 0; None, value 0, is the type's default.
 */
namespace TorleLix.Pets;

public enum SpecialDate
{
    None, Eastern, FirstOfApril, Friday13, Halloween, Pentecost, SilvesterOrNewYear, ValentinesDay, Birthday
}
