// Stand-in for the Bing Maps WPF control library (Microsoft.Maps.MapControl.WPF), written from its callers in
// this project. The only type they name is MapPolyline, which a driver's trail holds (DriverOnMap.Line) without
// using any of its members; the maps the program shows are drawn by the map script inside WebView2.
using System.Windows;

namespace Microsoft.Maps.MapControl.WPF
{
    /// <summary>
    /// A line drawn on a map.
    /// </summary>
    public class MapPolyline : FrameworkElement
    {
    }
}
