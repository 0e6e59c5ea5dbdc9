// STAND-IN: part of the device link stand-in (see LinkManager.cs).
namespace Link
{
    /// <summary>
    /// What a session reports while it runs; Terminate is set once it has ended.
    /// </summary>
    public class TransferProgress
    {
        public bool Terminate { get; set; }
        public string FileName { get; set; }
        public int FileProgress { get; set; }
        public long FileSize { get; set; }
    }
}
