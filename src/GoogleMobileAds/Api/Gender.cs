/*
 * Gender values in GoogleMobileAds.Api, with Unknown as the default value.
 */
namespace GoogleMobileAds.Api
{
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
