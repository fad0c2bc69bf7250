namespace AlveTra.Screens
{
    /// <summary>The platforms by the names the views' printing compares Global.Platform with.</summary>
    public static class EPlatform
    {
        public const Platform eWindows = Platform.Windows;
    }
}
