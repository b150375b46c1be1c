/*
 * Holds a text and string value pair; setters are assembly-internal.
 */
namespace CalriRen.WPF.Common
{
    public class SelectListItem
    {
        public string Text { get; internal set; }
        public string Value { get; internal set; }
    }
}
