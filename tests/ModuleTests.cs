/*
 * Drives the print-server module through its host phases and acts as its print client, checking
 * the exact order of progress and client callbacks. The constructor runs Init and Register, takes
 * the server from PrintDeviceConnector, registers the test as client and consumes the first
 * Connected and ObstructionResolved. Dispose runs Terminate only while a server is still
 * registered, so a test that terminates the module itself is not terminated twice. Client
 * callbacks and every ProgressMonitor write through Record into one log, and Expect waits for that
 * log and then clears it, so each Expect checks only what happened since the previous one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Ixvera.Dvcprx.PrintServer;
using Ixvera.IFace.PrintI;
using Xunit;

// The module keeps one static State: its tests run one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// Each test plays the host and the print client: the module is initialised and registered, and
/// the client attached, as the host joins them; every callback is recorded in order.
/// </summary>
public class ModuleTests : IPrintDeviceClient, IDisposable
{
    /// <summary>
    /// Record and Expect both lock this list, because Expect polls it while callbacks are still
    /// arriving.
    /// </summary>
    private readonly List<string> log    = new List<string>();
    private readonly Module       module = new Module();
    private readonly IPrintDevice server;
    /// <summary>
    /// Not readonly because AClientAttachesAgainAfterTheLastOneDetached replaces it after
    /// registering again.
    /// </summary>
    private IPrinter              printer;

    public ModuleTests()
    {
        module.Run( Module.Phase.Init );
        module.Run( Module.Phase.Register );
        server  = PrintDeviceConnector.Server;
        printer = server.RegisterClient( this );
        // Consuming the attach callbacks here lets every test begin with an empty log.
        Expect( "Connected", "ObstructionResolved" );
    }

    public void Dispose()
    {
        if ( PrintDeviceConnector.Server != null )
        {
            module.Run( Module.Phase.Terminate );
        }
    }

    [Fact]
    public void StartReconnectsTheClientAndTerminateUnregistersTheServer()
    {
        Assert.Equal( "PRINTSERVER", module.Name );

        module.Run( Module.Phase.Start );
        Expect( "Connected" );

        // A set's delay that ends after termination finds the state cleared and must not fail.
        int nullReferences = 0;
        // A first-chance handler also sees exceptions that are caught and only logged, so a
        // swallowed NullReferenceException still raises the count.
        EventHandler<FirstChanceExceptionEventArgs> count = ( sender, args ) =>
        {
            if ( args.Exception is NullReferenceException )
            {
                Interlocked.Increment( ref nullReferences );
            }
        };
        AppDomain.CurrentDomain.FirstChanceException += count;
        OpenSet( "set" ).Close( Monitor( "close" ), SetDelimiter.SetDelimiterFinished, default );

        module.Run( Module.Phase.Terminate );
        Assert.Null( PrintDeviceConnector.Server );

        // The 1.5 seconds outlast the one-second delay started by the finished close, so that
        // delay ends after Terminate has run.
        Thread.Sleep( 1500 );
        // The handler is process-wide, so it is removed before the assert to keep later tests from
        // being counted.
        AppDomain.CurrentDomain.FirstChanceException -= count;
        Assert.Equal( 0, nullReferences );
    }

    [Fact]
    public void AClientAttachesAgainAfterTheLastOneDetached()
    {
        server.UnregisterClient( this );
        printer = server.RegisterClient( this );
        Expect( "Connected", "ObstructionResolved" );

        OpenSet( "set" );
        // After the client attaches again, the first set starts processing once more.
        Expect( "ProcessingStarted", "set Completed" );
    }

    [Fact]
    public void OpeningSetsStartsProcessingForTheFirstOnly()
    {
        OpenSet( "a" );
        OpenSet( "b" );
        // Two sets give one ProcessingStarted, before both set completions.
        Expect( "ProcessingStarted", "a Completed", "b Completed" );
    }

    [Fact]
    public void ClosedSheetsPrintInOrderWithTheNewestHeldBack()
    {
        ISet set = OpenSet( "set" );
        for ( int number = 1; number <= 3; number++ )
        {
            OpenSheet( set, "sheet " + number ).Close( false );
        }
        set.ClearOutput( "", Monitor( "clear" ) );
        // Of three closed sheets only 1 and 2 complete; sheet 3 is the newest and is held back,
        // and the clear completes after them.
        Expect( "ProcessingStarted", "set Completed", "sheet 1 Completed", "sheet 2 Completed", "clear Completed" );
    }

    [Fact]
    public void AFinishedSetPrintsItsHeldSheetASecondLaterThenEjects()
    {
        ISet set = OpenSet( "set" );
        OpenSheet( set, "sheet" ).Close( true );
        set.Close( Monitor( "close" ), SetDelimiter.SetDelimiterFinished, default );
        set.ClearOutput( "", Monitor( "clear" ) );
        // The clear completes first; the held sheet, the ejection and the suspension follow only
        // after the delay, which Expect's 25-second wait covers.
        Expect( "ProcessingStarted", "set Completed", "clear Completed",
                "sheet Completed", "close Ejected", "ProcessingSuspended" );
    }

    [Fact]
    public void CancelCompletesEachSheetOnce()
    {
        ISet set = OpenSet( "set" );
        OpenSheet( set, "closed" ).Close( false );
        OpenSheet( set, "open" );
        set.Cancel( Monitor( "cancel" ), false );
        set.Cancel( Monitor( "again" ), false );
        // The second cancel completes only its own monitor, because both sheets were already
        // completed by the first.
        Expect( "ProcessingStarted", "set Completed", "closed Completed", "open Completed",
                "cancel Completed", "again Completed" );
    }

    [Theory]
    [InlineData( "Pause" )]
    [InlineData( "CancelAll" )]
    [InlineData( "CancelLastSet" )]
    public void AFlushPrintsTheHeldSheetAndEjectsASetClosedUnfinished( string flush )
    {
        ISet set = OpenSet( "set" );
        OpenSheet( set, "sheet" ).Close( true );
        set.Close( Monitor( "close" ), SetDelimiter.SetDelimiterNone, default );
        set.ClearOutput( "", Monitor( "clear" ) );
        // A set closed with SetDelimiterNone is not ejected and its held sheet does not print
        // without a flush.
        Expect( "ProcessingStarted", "set Completed", "clear Completed" );

        Flush( flush );
        // All three flush operations are expected to give this same sequence, with the flush
        // monitor completing last.
        Expect( "sheet Completed", "close Ejected", "ProcessingSuspended", "flush Completed" );
    }

    [Fact]
    public void ResumeAndClearOutputOnThePrinterCompleteAtOnce()
    {
        printer.Resume( Monitor( "resume" ), default );
        printer.ClearOutput( "", Monitor( "clear" ) );
        // No Expect wait here, so both completions must already be in the log when the calls
        // return.
        Assert.Equal( new[] { "resume Completed", "clear Completed" }, log );
    }

    [Fact]
    public void RevokeAllCompletesEverySheetAndSuspendsOnlyWhenSetsAreOpen()
    {
        // With no set open, RevokeAll completes its monitor without ProcessingSuspended.
        printer.RevokeAll( Monitor( "none" ) );
        Expect( "none Completed" );

        ISet a = OpenSet( "a" );
        ISet b = OpenSet( "b" );
        OpenSheet( a, "a1" ).Close( false );
        OpenSheet( b, "b1" );
        printer.RevokeAll( Monitor( "revoke" ) );
        // Sheet b1 was never closed and is still completed by the revoke.
        Expect( "ProcessingStarted", "a Completed", "b Completed", "a1 Completed", "b1 Completed",
                "ProcessingSuspended", "revoke Completed" );
    }

    [Fact]
    public void AnOpenSheetOrAnUnclosedSetHoldsBackWhatFollowsAndSetsEjectInOrder()
    {
        ISet a = OpenSet( "a" );
        ISet b = OpenSet( "b" );
        ISheet a1 = OpenSheet( a, "a1" );
        OpenSheet( b, "b1" ).Close( false );
        OpenSheet( b, "b2" ).Close( false );
        b.Close( Monitor( "b close" ), SetDelimiter.SetDelimiterNone, default );
        Flush( "Pause" );
        // The open sheet a1 holds back b's closed sheets and b's ejection, even though b is closed
        // and a flush ran.
        Expect( "ProcessingStarted", "a Completed", "b Completed", "flush Completed" );

        a1.Close( false );
        Flush( "Pause" );
        // Closing a1 releases only a1; set a is still unclosed, so b stays held.
        Expect( "a1 Completed", "flush Completed" );

        a.Close( Monitor( "a close" ), SetDelimiter.SetDelimiterNone, default );
        Flush( "Pause" );
        // Once a is closed, it ejects before any of b's sheets print.
        Expect( "a close Ejected", "b1 Completed", "b2 Completed", "b close Ejected",
                "ProcessingSuspended", "flush Completed" );
    }

    [Fact]
    public void AFinishedSetEjectedBeforeItsDelayDoesNotPrintALaterHeldSheet()
    {
        ISet a = OpenSet( "a" );
        ISet b = OpenSet( "b" );
        OpenSheet( a, "a1" ).Close( false );
        a.Close( Monitor( "a close" ), SetDelimiter.SetDelimiterFinished, default );
        OpenSheet( b, "b1" ).Close( false );
        // The sleep lets a's one-second delay end; b1 must stay unprinted because the delay
        // belongs to a, which was already ejected.
        Thread.Sleep( 1500 );
        b.ClearOutput( "", Monitor( "clear" ) );
        Expect( "ProcessingStarted", "a Completed", "b Completed", "a1 Completed", "a close Ejected",
                "clear Completed" );
    }

    void IPrintDeviceClient.Connected()           { Record( "Connected" ); }
    void IPrintDeviceClient.ObstructionResolved() { Record( "ObstructionResolved" ); }
    void IPrintDeviceClient.ProcessingStarted()   { Record( "ProcessingStarted" ); }
    void IPrintDeviceClient.ProcessingSuspended() { Record( "ProcessingSuspended" ); }

    private void Record( string entry )
    {
        lock ( log )
        {
            log.Add( entry );
        }
    }

    /// <summary>
    /// Waits, 25 seconds at most, for as many callbacks as expected, checks them and forgets them.
    /// </summary>
    private void Expect( params string[] expected )
    {
        // The wait stops as soon as enough entries arrive, so a late extra callback shows up in
        // the next Expect; on timeout the result is ignored and Assert.Equal reports the actual
        // log.
        SpinWait.SpinUntil( () => { lock ( log ) { return log.Count >= expected.Length; } }, 25000 );
        lock ( log )
        {
            Assert.Equal( expected, log );
            log.Clear();
        }
    }

    private void Flush( string operation )
    {
        IProgressMonitor monitor = Monitor( "flush" );
        switch ( operation )
        {
            case "Pause":     printer.Pause( monitor, false, default ); break;
            case "CancelAll": printer.CancelAll( monitor );             break;
            // Any name other than Pause or CancelAll lands here, including the theory's
            // CancelLastSet.
            default:          printer.CancelLastSet( monitor, false );  break;
        }
    }

    private IProgressMonitor Monitor( string name )
    {
        // The monitor records "name Completed" or "name Ejected" into this test's log.
        return new ProgressMonitor( this, name );
    }

    private ISet OpenSet( string name )
    {
        return printer.OpenSet( Monitor( name ), new SetAttributes() );
    }

    private ISheet OpenSheet( ISet set, string name )
    {
        return set.OpenSheet( Monitor( name ), new SheetAttributes(), new MediaAttributes() );
    }

    private class ProgressMonitor : IProgressMonitor
    {
        private readonly ModuleTests test;
        private readonly string      name;

        internal ProgressMonitor( ModuleTests test, string name )
        {
            this.test = test;
            this.name = name;
        }

        public void Completed( CompleteResult result ) { test.Record( name + " Completed" ); }
        public void Ejected( CompleteResult result )   { test.Record( name + " Ejected" ); }
    }
}
