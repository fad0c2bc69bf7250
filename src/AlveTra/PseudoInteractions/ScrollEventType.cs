namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// How a scroll happened, as int codes (like Velvario.HPV_Solo.Screens.Task_Usage.ScrollEventType, which callers pass too)
    /// </summary>
    public static class ScrollEventType
    {
        public const int ThumbPosition = 4;
    }
}
