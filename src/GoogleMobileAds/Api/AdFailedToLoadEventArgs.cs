/*
 * Event data for a failed ad load, carrying a settable error message.
 */
namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : System.EventArgs
    {
        public AdFailedToLoadEventArgs()
        {

        }

        public string Message { get; set; }
    }
}
