namespace AlveTra
{
    /// <summary>Where a printed calendar puts the tasks that do not fit in their day.</summary>
    public enum AdditionalType
    {
        MixedWithMonths, AfterLastPage
    }
}
