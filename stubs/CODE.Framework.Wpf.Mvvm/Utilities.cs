// Stand-in for CODE.Framework.Wpf.Utilities (not served here): 006 imports the namespace but uses nothing from it, so it holds only this marker.
namespace CODE.Framework.Wpf.Utilities
{
    internal static class NamespaceMarker
    {
    }
}
