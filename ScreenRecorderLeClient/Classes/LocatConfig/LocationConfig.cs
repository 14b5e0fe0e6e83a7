/*
 * Provides one fixed setting: GetDifferentExePriceBuess always returns 1.
 */
namespace ScreenRecorderLeClient.Classes.LocatConfig
{
    public class LocationConfig
    {
        public static int GetDifferentExePriceBuess()
        {
            return 1;

        }
    }
}
