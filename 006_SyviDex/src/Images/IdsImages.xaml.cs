/*
 * A view control whose dependency properties forward each change to the ImagesViewModel held as
 * DataContext of its Root element. Every callback checks the owner type and the value type before
 * copying, so the model only receives values of the declared type. Height and Width also size the
 * control itself, while ImageHeight and ImageWidth only set the resolution the model requests. The
 * model downloads images again after its type, name or image size options change.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Protocol.Data;

namespace SyviDex.Images
{
    #region view

    public partial class IdsImages
    {
        #region dependent properties

        /// <summary>
        /// The default is the enum's zero value, matching the model's own default, so an unset
        /// ImageType and the model agree without any callback.
        /// </summary>
        public static readonly DependencyProperty ImageTypeProperty = DependencyProperty.Register("ImageType",
            typeof(GetImages.IMAGE_TYPE), typeof(IdsImages),
            new FrameworkPropertyMetadata(default(GetImages.IMAGE_TYPE), ImageTypePropertyChangedCallback));

        /// <summary>
        /// WPF calls this only when the effective value changes, so assigning the same image type
        /// again forwards nothing to the model.
        /// </summary>
        private static void ImageTypePropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is IdsImages IdsImages && e.NewValue is GetImages.IMAGE_TYPE value)
                IdsImages.Model.ImageType = value;
        }

        [Category("Options")]
        public GetImages.IMAGE_TYPE ImageType
        {
            get => (GetImages.IMAGE_TYPE) GetValue(ImageTypeProperty);
            set => SetValue(ImageTypeProperty, value);
        }

        public static readonly DependencyProperty ShowDetailsProperty = DependencyProperty.Register("ShowDetails",
            typeof(bool), typeof(IdsImages),
            new FrameworkPropertyMetadata(false, ShowDetailsPropertyChangedCallback));

        private static void ShowDetailsPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is IdsImages IdsImages && e.NewValue is bool value) IdsImages.Model.ShowDetails = value;
        }

        public bool ShowDetails
        {
            get => (bool) GetValue(ShowDetailsProperty);
            set => SetValue(ShowDetailsProperty, value);
        }

        /// <summary>
        /// Registered as an int under the name Height on this type; the int property below hides
        /// the inherited double Height of FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(int),
            typeof(IdsImages),
            new FrameworkPropertyMetadata(1500, HeightPropertyChangedCallback));

        private static void HeightPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The cast reaches the inherited FrameworkElement.Height; without it the assignment
            // would hit the hiding int property and set this same dependency property again
            // instead of the layout size.
            if (d is IdsImages IdsImages && e.NewValue is int value)
            {
                ((FrameworkElement) IdsImages).Height = value;
                IdsImages.Model.Height = value;
            }
        }

        public int Height
        {
            get => (int) GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }

        /// <summary>
        /// The 1500 default equals the model's ImageHeight default, so leaving this property unset
        /// needs no callback.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight",
            typeof(int), typeof(IdsImages),
            new FrameworkPropertyMetadata(1500, ImageHeightPropertyChangedCallback));

        private static void ImageHeightPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is IdsImages IdsImages && e.NewValue is int value) IdsImages.Model.ImageHeight = value;
        }

        [Category("Options")]
        public int ImageHeight
        {
            get => (int) GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        /// <summary>
        /// As with Height, the 2100 default is not pushed through the callback, so the control's
        /// layout width stays unset until Width is assigned.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(int),
            typeof(IdsImages),
            new FrameworkPropertyMetadata(2100, WidthPropertyChangedCallback));

        private static void WidthPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is IdsImages IdsImages && e.NewValue is int value)
            {
                ((FrameworkElement) IdsImages).Width = value;
                IdsImages.Model.Width = value;
            }
        }

        public int Width
        {
            get => (int) GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth",
            typeof(int), typeof(IdsImages),
            new FrameworkPropertyMetadata(2100, ImageWidthPropertyChangedCallback));

        private static void ImageWidthPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is IdsImages IdsImages && e.NewValue is int value) IdsImages.Model.ImageWidth = value;
        }

        [Category("Options")]
        public int ImageWidth
        {
            get => (int) GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        public static readonly DependencyProperty ImageNameProperty = DependencyProperty.Register("ImageName",
            typeof(string), typeof(IdsImages),
            new FrameworkPropertyMetadata("", ImageNamePropertyChangedCallback));

        private static void ImageNamePropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // ImageName feeds the model's Name, which the download request sends as the image name
            // or id.
            if (d is IdsImages IdsImages && e.NewValue is string value) IdsImages.Model.Name = value;
        }

        [Category("Options")]
        public string ImageName
        {
            get => (string) GetValue(ImageNameProperty);
            set => SetValue(ImageNameProperty, value);
        }

        #endregion

        #region runtime data

        private readonly ImagesViewModel Model;

        #endregion

        #region normal methods

        public IdsImages()
        {
            InitializeComponent();
            // Model is read from Root, which InitializeComponent creates; every callback above
            // dereferences Model and relies on this assignment.
            Model = (ImagesViewModel) Root.DataContext;
        }

        #endregion
    }

    #endregion
}
