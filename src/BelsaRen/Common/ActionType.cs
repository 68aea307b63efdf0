namespace BelsaRen.Common
{
    /// <summary>
    /// What btnAction does when clicked.
    /// </summary>
    public enum ActionType
    {
        Launch,
        RetryDownload,
        PackLogs
    }
}
