/*
 * Property-only attribute carrying one flag, Head, which stays false unless the constructor is
 * given true.
 */
namespace TorleLix.Remote
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataMemberAttribute : Attribute
    {
        public DataMemberAttribute(bool head = false)
        {
            this.Head = head;
        }

        public bool Head { get; private set; }
    }
}
