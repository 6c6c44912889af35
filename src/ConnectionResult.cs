/*
 * Outcomes of a connection attempt: success or one of four failure kinds.
 */
namespace StatusMonitor
{
    public enum ConnectionResult
    {
        ConnectionSuccess,
        MissingPrinterOrPortInfo,
        UnableToConnect,
        ErrorTryingToConnect,
        PrinterInUse,
    }
}
