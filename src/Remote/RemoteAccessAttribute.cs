/*
 * Class-level attribute recording the HTTP methods a class allows; DataFormat is always "JSON",
 * because the constructor fixes it and its setter is private.
 */
namespace TorleLix.Remote
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RemoteAccessAttribute : Attribute
    {
        public RemoteAccessAttribute(HttpMethod allowedMethods)
        {
            this.DataFormat = "JSON";
            this.AllowedMethods = allowedMethods;
        }

        public string DataFormat { get; private set; }

        public HttpMethod AllowedMethods { get; private set; }
    }
}
