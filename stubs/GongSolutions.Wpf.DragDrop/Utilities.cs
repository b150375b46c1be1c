// Stand-in for GongSolutions.Wpf.DragDrop.Utilities (not served here): 006 imports the namespace but uses nothing from it, so it holds only this marker.
namespace GongSolutions.Wpf.DragDrop.Utilities
{
    internal static class NamespaceMarker
    {
    }
}
