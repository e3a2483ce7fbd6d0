// Stand-in for FFImageLoading.Forms, which NuGet does not serve here: a plain Image that holds
// its loading placeholder; no caching.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public ImageSource LoadingPlaceholder { get; set; }
    }
}
