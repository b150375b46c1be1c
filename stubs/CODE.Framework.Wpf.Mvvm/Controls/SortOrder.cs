// Stand-in for CODE.Framework.Wpf.Controls (not served here): SortOrder, the column sort direction 006's protocol picker keeps.
namespace CODE.Framework.Wpf.Controls
{
    /// <summary>
    /// Direction a list column is sorted in; None until a column has been chosen.
    /// </summary>
    public enum SortOrder
    {
        None,
        Ascending,
        Descending
    }
}
