// Stand-in for MaterialDesignThemes.Wpf (not served by this machine's registry): the shadow depth
// attached property that the add-in's windows set. See README.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    public enum ShadowDepth
    {
        Depth0
    }

    public static class ShadowAssist
    {
        public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.RegisterAttached(
            "ShadowDepth", typeof(ShadowDepth), typeof(ShadowAssist), new FrameworkPropertyMetadata(ShadowDepth.Depth0));

        public static void SetShadowDepth(DependencyObject element, ShadowDepth value) => element.SetValue(ShadowDepthProperty, value);
    }
}
