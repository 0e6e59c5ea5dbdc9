// STAND-IN: part of the device link stand-in (see LinkManager.cs).
namespace Link
{
    /// <summary>
    /// How a session ended.
    /// </summary>
    public enum eLinkManager
    {
        kSuccess,
        kConnectionFailed,
        kAborted
    }
}
