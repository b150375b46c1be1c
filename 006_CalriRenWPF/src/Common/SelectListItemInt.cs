/*
 * Holds a text and integer value pair; setters are assembly-internal.
 */
namespace CalriRen.WPF.Common
{
    public class SelectListItemInt
    {
        public string Text { get; internal set; }
        public int Value { get; internal set; }
    }
}
