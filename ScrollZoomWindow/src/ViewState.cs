namespace ScrollZoomWindow
{
    /// <summary>
    /// What the preview shows: the spinner while waiting for an image, else the latest frame
    /// (live, or while a property is being configured).
    /// </summary>
    public enum ViewState
    {
        Live,
        WAITING_FOR_IMAGE,
        None,
        CONFIGURATION
    }
}
