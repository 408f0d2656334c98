/*
 * Marker: on a property or method it demands an admin login.
 */
namespace TorleLix.Remote;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
public class RequiresAdminAttribute : Attribute
{
    public RequiresAdminAttribute()
    {
    }
}
