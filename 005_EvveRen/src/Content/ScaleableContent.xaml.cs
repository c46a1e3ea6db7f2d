/*
 * Wraps any content in a control whose zoom is driven by a slider. The Scale dependency property
 * pushes each new value into DisplayScaleSlider. The slider's ValueChanged handler applies its
 * value as a LayoutTransform on ContentControl, and the Content property forwards its value into
 * ContentControl. A LayoutTransform makes the layout re-measure the content at its scaled size.
 * DoScale reads the slider rather than Scale, so a Scale change reaches the content only by way of
 * the slider.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace EvveRen.Content
{

    public partial class ScaleableContent 
    {
        /// <summary>
        /// Defaults to 1, which means no zoom, and affects arrange. The callback copies each new
        /// value into the slider.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale"
                                                                                         , typeof(double)
                                                                                         , typeof(ScaleableContent)
                                                                                         , new FrameworkPropertyMetadata(1d
                                                                                             , FrameworkPropertyMetadataOptions.AffectsArrange
                                                                                             , ScalePropertyChangedCallback));
        public static readonly DependencyProperty SliderBackgroundProperty = DependencyProperty.Register("SliderBackground"
                                                                                         , typeof(Brush)
                                                                                         , typeof(ScaleableContent)
                                                                                         , new FrameworkPropertyMetadata(Brushes.LightBlue));
        /// <summary>
        /// The callback forwards each new value to the inner ContentControl, so the content is
        /// placed inside the scaled host.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content"
                                                                                         , typeof(object)
                                                                                         , typeof(ScaleableContent)
                                                                                         , new FrameworkPropertyMetadata(null
                                                                                             , FrameworkPropertyMetadataOptions.AffectsRender
                                                                                             , ContentPropertyChangedCallback));

        public ScaleableContent()
        {
            InitializeComponent();
        }

        private void DoScale()
        {
            // The null check lets DoScale run before ContentControl is set.
            // UserControl_Initialized calls it again once initialization has finished.
            if (ContentControl != null)
            {
                var scale = DisplayScaleSlider.Value;
                // Equal X and Y factors keep the aspect ratio. For example, 1.5 turns a 100x40
                // element into 150x60 in layout.
                ContentControl.LayoutTransform = new ScaleTransform(scale, scale);
            }
        }

        private void DisplayScaleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => DoScale();

        private static void ScalePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The type checks skip the update when the sender is another type or the value is not
            // a double. When the slider value actually changes, its ValueChanged handler runs
            // DoScale.
            if (d is ScaleableContent scaleableContent && e.NewValue is double value)
                scaleableContent.DisplayScaleSlider.Value = value;
        }

        private static void ContentPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScaleableContent scaleableContent)
                scaleableContent.ContentControl.Content = e.NewValue;
        }

        /// <summary>
        /// Applies the slider's starting value once initialization completes. This covers any
        /// change that arrived while ContentControl was still null.
        /// </summary>
        private void UserControl_Initialized(object sender, System.EventArgs e) => DoScale();

        [Category("Common")]
        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        [Category("Appearance")]
        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        [Category("Brush")]
        public Brush SliderBackground
        {
            get => (Brush)GetValue(SliderBackgroundProperty);
            set => SetValue(SliderBackgroundProperty, value);
        }
    }
}
