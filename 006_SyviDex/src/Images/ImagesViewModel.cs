/*
 * Downloads images of a chosen type and name at a requested resolution through the shared Azure
 * client and exposes them as bindable bitmaps with name, status and time text. WhenOptionChanges
 * runs after changes to any of the four request options. It replaces non-positive sizes and awaits
 * the download. It then builds the bitmaps and swaps in a new Images collection on the UI thread.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media.Imaging;
using Ids;
using Protocol.Data;
using XamlViewModel.Wpf;
using AzureRemoteService;

namespace SyviDex.Images
{
    #region images

    internal sealed class ImagesViewModel : ViewModelBase
    {
        #region models

        public class ImageAndDetails
        {
            public BitmapImage Image { get; }
            public string Name { get; }
            public string Description { get; }
            public string DateTime { get; }

            public ImageAndDetails(BitmapImage image, string name, string description, DateTimeOffset dateTime)
            {
                Image = image;
                Name = name;
                Description = description;
                // Stored as text in the current culture's full date/time pattern, so the view
                // binds to a ready string.
                DateTime = dateTime.ToString("F");
            }
        }

        #endregion

        #region dependent properties

        public ObservableCollection<ImageAndDetails> Images
        {
            // Until the first download completes, every instance returns the same static empty
            // collection.
            get => Get(() => Images, EmptySources);
            set => Set(() => Images, value);
        }

        #endregion

        #region normal propertie

        public GetImages.IMAGE_TYPE ImageType
        {
            get => Get(() => ImageType, default(GetImages.IMAGE_TYPE));
            set => Set(() => ImageType, value);
        }

        public int ImageHeight
        {
            get => Get(() => ImageHeight, 1500);
            set => Set(() => ImageHeight, value);
        }

        public int ImageWidth
        {
            get => Get(() => ImageWidth, 2100);
            set => Set(() => ImageWidth, value);
        }

        public string Name
        {
            get => Get(() => Name, "");
            set => Set(() => Name, value);
        }

        public bool ShowDetails
        {
            get => Get(() => ShowDetails, false);
            set => Set(() => ShowDetails, value);
        }

        #endregion

        #region runtime data

        public int Height = 1500;
        public int Width = 2100;

        #endregion

        [DependsUpon150(nameof(ImageType))]
        [DependsUpon150(nameof(Name))]
        [DependsUpon150(nameof(ImageHeight))]
        [DependsUpon150(nameof(ImageWidth))]
        public async void WhenOptionChanges()
        {
            int Ih = ImageHeight;
            // A zero or negative height falls back to 1500 and is written back: an ImageHeight of
            // -5 sends 1500 and leaves ImageHeight at 1500.
            if (Ih <= 0)
            {
                Ih = 1500;
                ImageHeight = Ih;
            }

            int Iw = ImageWidth;
            if (Iw <= 0)
            {
                Iw = 2100;
                ImageWidth = Iw;
            }

            // The method is async void, so a failed download is caught here and the current
            // images are kept.
            Protocol.Data.Images DownloadedImages;
            try
            {
                DownloadedImages = await ((IdsClient) Azure.Client).RequestDownloadImageByType(new GetImages
                {
                    ImageType = ImageType, ImageNameOrId = Name,
                    Resolution = new GetImages.ImageResolution {Height = Ih, Width = Iw}
                });
            }
            catch (Exception)
            {
                return;
            }
            // Bitmaps are created inside the dispatcher call so they belong to the UI thread that
            // binds them.
            Dispatcher.Invoke(() =>
            {
                ObservableCollection<ImageAndDetails> Sources = new ObservableCollection<ImageAndDetails>();
                if (DownloadedImages != null)
                {
                    foreach (Image DownloadedImage in DownloadedImages)
                    {
                        BitmapImage Source = new BitmapImage();
                        Source.BeginInit();
                        // OnLoad decodes the whole stream at EndInit, so the bitmap no longer
                        // needs the memory stream afterwards.
                        Source.CacheOption = BitmapCacheOption.OnLoad;
                        Source.StreamSource = new MemoryStream(DownloadedImage.Bytes);
                        Source.EndInit();
                        // The shown name drops folder and extension, so a name of
                        // "scans/front.jpg" becomes "front".
                        Sources.Add(new ImageAndDetails(Source, Path.GetFileNameWithoutExtension(DownloadedImage.Name),
                            DownloadedImage.Status.AsString(), DownloadedImage.DateTime));
                    }
                }

                // A null result still replaces Images with an empty collection, clearing the view;
                // a fresh collection is assigned rather than the old one being edited.
                Images = Sources;
            });
        }

        private static readonly ObservableCollection<ImageAndDetails> EmptySources =
            new ObservableCollection<ImageAndDetails>();
    }

    #endregion
}
