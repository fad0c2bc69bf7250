namespace AlveTra.Collaborative_Gantt_Chart
{
    /// <summary>How connecting to a collaboration session ended.</summary>
    public enum ConnectResult
    {
        Success, MaxUsersExceeded, FileOpenError, NetworkError, UnknownError
    }
}
