namespace AlveTra.Screens
{
    /// <summary>Names of the platforms, as values of Global.Platform.</summary>
    public static class PlatformType
    {
        public const Platform iOS = Platform.IOS, Android = Platform.Android;
    }
}
