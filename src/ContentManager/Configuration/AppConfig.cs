namespace ContentManager.Configuration
{
    /// <summary>
    /// Names shown in message boxes and logs.
    /// </summary>
    public static class AppConfig
    {
        public const string Title = "Content Manager";
        public const string DeviceName = "UME";
    }
}
