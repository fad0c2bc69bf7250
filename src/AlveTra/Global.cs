namespace AlveTra
{
    /// <summary>The application state the code reads; the host sets it up.</summary>
    public static class Global
    {
        /// <summary>The text of the keys; null until the host sets it.</summary>
        public static Velvario.MPPPCL.Mpp.Lang lang;

        /// <summary>The font family of the user interface, as fontconfig knows it.</summary>
        public static string GetUiFontName()
        {
            return "DejaVu Sans";
        }
    }
}
