namespace Torlavex.AppBase.Ratings
{
    /// <summary>A store's page where the user rates the app.</summary>
    public interface IRating
    {
        void OpenRatingWindow();
    }
}
