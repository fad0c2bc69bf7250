namespace AlveTra.GridControl
{
    /// <summary>
    /// Tells that the grid's edit control changed (null when the editing ended).
    /// </summary>
    public delegate void ChangedEventHandler(object sender);
}
