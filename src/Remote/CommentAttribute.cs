/*
 * Attribute that holds one text string, can be placed on classes, methods and properties, and is
 * read back through Text.
 */
namespace TorleLix.Remote
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class CommentAttribute : Attribute
    {
        public CommentAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }
}
