namespace ScrollZoomWindow
{
    /// <summary>
    /// View states; no use of them appears among these files.
    /// </summary>
    public enum ViewState
    {
        Live,
        Wait,
        None
    }
}
