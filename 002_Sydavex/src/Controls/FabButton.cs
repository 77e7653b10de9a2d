using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex
{
    /// <summary>
    /// The round floating action button of the Messages page (compose on Android).
    /// </summary>
    public class FabButton : ImageButton
    {
    }

    /// <summary>
    /// An image named by its platform resource, e.g. {local:PlatformImage SourceImage=round_create_white_36}.
    /// </summary>
    [ContentProperty(nameof(SourceImage))]
    public class PlatformImage : IMarkupExtension<ImageSource>
    {
        public string SourceImage { get; set; }

        public ImageSource ProvideValue(System.IServiceProvider serviceProvider)
        {
            return ImageSource.FromFile(SourceImage);
        }

        object IMarkupExtension.ProvideValue(System.IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
