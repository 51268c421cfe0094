// Win2D stand-in (see Canvas.cs): Controls/ChatPanelControl.xaml.cs imports these two namespaces but uses no type
// from them, so they only need to exist.
namespace Microsoft.Graphics.Canvas.Effects
{
    internal static class NamespaceMarker;
}

namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    internal static class NamespaceMarker;
}
