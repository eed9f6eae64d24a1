// Stand-in for the host's library Ixvera.IFace.PrintI (the maker's, served by no registry): the
// print-device interfaces and the connector where a print server registers for its client.
namespace Ixvera.IFace.PrintI
{
    public class CompleteResult { }

    public class SetAttributes { }

    public class SheetAttributes { }

    public class MediaAttributes { }

    public class PageAttributes { }

    public enum PauseReason { }

    public enum ReconditionActionType { }

    public enum StackEject { }

    public enum SetDelimiter { SetDelimiterNone, SetDelimiterFinished }

    public interface IProgressMonitor
    {
        void Completed( CompleteResult result );

        void Ejected( CompleteResult result );
    }

    public interface IPrintDeviceClient
    {
        void Connected();

        void ObstructionResolved();

        void ProcessingStarted();

        void ProcessingSuspended();
    }

    public interface IPrinterSuspendClient { }

    public interface ISheet
    {
        void AddBackSide( PageAttributes attributes );

        void AddFrontSide( PageAttributes attributes );

        void Close( bool last );
    }

    public interface ISet
    {
        void Cancel( IProgressMonitor monitor, bool jobDeleted );

        void ClearOutput( string location, IProgressMonitor monitor );

        void Close( IProgressMonitor monitor, SetDelimiter delimiter, StackEject ejectStack );

        ISheet OpenSheet( IProgressMonitor monitor, SheetAttributes attributes, MediaAttributes media );

        void UpdateSettings( SetAttributes attributes );
    }

    public interface IPrinter
    {
        void CancelAll( IProgressMonitor monitor );

        void CancelLastSet( IProgressMonitor monitor, bool jobDeleted );

        void ClearOutput( string location, IProgressMonitor monitor );

        void ConfirmConnected();

        void ConfirmDisconnected();

        void ForceCloseEngineJobRequested();

        void HoldOnCopySetRequested();

        ISet OpenSet( IProgressMonitor monitor, SetAttributes attributes );

        void Pause( IProgressMonitor monitor, bool cleanupQueue, PauseReason pauseReason );

        void Resume( IProgressMonitor monitor, PauseReason pauseReason );

        void RevokeAll( IProgressMonitor monitor );
    }

    public interface IPrintDevice
    {
        IPrinter RegisterClient( IPrintDeviceClient client );

        void RegisterSuspendClient( IPrinterSuspendClient client );

        void ResetReconditionAction( ReconditionActionType action );

        void UnregisterClient( IPrintDeviceClient client );

        void UnregisterSuspendClient( IPrinterSuspendClient client );
    }

    /// <summary>
    /// Where a print server registers itself, and where its client finds it.
    /// </summary>
    public static class PrintDeviceConnector
    {
        public static IPrintDevice Server { get; private set; }

        public static void RegisterServer( IPrintDevice server )
        {
            Server = server;
        }

        public static void UnregisterServer()
        {
            Server = null;
        }
    }
}
