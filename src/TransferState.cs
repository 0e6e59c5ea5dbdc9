/*
 * Four named transfer states; Terminated is the zero, default value.
 */
namespace DataProxy
{
    public enum TransferState
    {
        Terminated,
        Aborted,
        Reading,
        Writing
    }
}
