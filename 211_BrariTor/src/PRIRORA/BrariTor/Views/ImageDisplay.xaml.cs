/*
 * Image view backed by a view model that is built with the Ralvodor directory and the name of the
 * no-waveform placeholder cache key. UpdateImage hands new image paths straight to that view
 * model, and IsGrayed is a bindable flag that defaults to false.
 */
namespace PRIRORA.BrariTor.Views
{
    using System.Windows;
    using GUIFramework.Assigner;
    using NetworkTypes;
    using UIFramework.Assigner;
    using UtilsLib;
    using GUIFramework;
    using GUIUtils.Images;

    public partial class ImageDisplay : AssignerControlView
    {
        ImageDisplayViewModel imagePresenter;

        public ImageDisplay()
        {
            imagePresenter = new ImageDisplayViewModel(SystemFilePaths.RalvodorDir, BitmapImageCache.ImageDataCacheKey.NoWaveformLoadedIcon.ToString());

            // The DataContext is set before InitializeComponent so the XAML bindings resolve
            // against the view model as soon as they are created.
            this.DataContext = imagePresenter;
            InitializeComponent();
        }

        public static readonly DependencyProperty IsGrayedProperty =
            DependencyProperty.Register("IsGrayed", typeof(bool), typeof(ImageDisplay),
                new UIPropertyMetadata(false));

        public bool IsGrayed
        {
            get { return (bool)GetValue(IsGrayedProperty); }
            set { SetValue(IsGrayedProperty, value); }
        }


        public void UpdateImage(string imagePath)
        {
            imagePresenter.UpdateImage(imagePath);
        }
    }
}
