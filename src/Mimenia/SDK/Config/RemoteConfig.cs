namespace Mimenia.SDK
{
    /// <summary>
    /// The settings group the game's server put this player in for a test of settings; empty while
    /// the server has put the player in none.
    /// </summary>
    public static class RemoteConfig
    {
        public static string groupID { get; set; } = string.Empty;
    }
}
