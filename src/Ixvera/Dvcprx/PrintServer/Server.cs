/*
 * Registers itself as the print device with PrintDeviceConnector and gives a Printer to each
 * client that connects. All client and suspend-client bookkeeping happens on the worker by writing
 * State.Inner, but RegisterClient returns its Printer to the caller before the worker has stored
 * it. One device client at a time is expected: registration asserts that no client or printer is
 * attached, and UnregisterClient clears both.
 */
using Ixvera.IFace.AO;
using Ixvera.IFace.PrintI;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.PrintServer
{
    internal class Server : IPrintDevice
    {
        public void Register()
        {
            PrintDeviceConnector.RegisterServer( this );
        }


        public void Unregister()
        {
            PrintDeviceConnector.UnregisterServer();
        }


        public IPrinter RegisterClient( IPrintDeviceClient client )
        {
            // Created on the caller's thread so it can be returned at once; the scheduled action
            // stores this same instance in State.Inner.
            var printer = new Printer();

            State.Get.ActiveObject.Schedule
                ( 
                    () =>
                         {
                            State.Inner inner = State.Get.InnerData;

                            Dus.Assert( inner.DeviceClient == null );
                            inner.DeviceClient = client;

                            Dus.Assert( inner.Printer == null );
                            inner.Printer = printer;

                            // After the client and printer are stored, the client is told it is
                            // connected and then that any obstruction is resolved.
                            client.Connected();

                            client.ObstructionResolved();
                        }
                );

            return printer;
        }


        public void RegisterSuspendClient( IPrinterSuspendClient client )
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    State.Get.InnerData.SuspendClient = client;
                }
            );
        }


        /// <summary>
        /// The action is accepted but only queues an empty action on the worker.
        /// </summary>
        public void ResetReconditionAction( ReconditionActionType action )
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                }
            );
        }


        public void UnregisterClient( IPrintDeviceClient client )
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    // The printer goes with its client, so another client can attach.
                    State.Get.InnerData.DeviceClient = null;
                    State.Get.InnerData.Printer      = null;
                }
            );
        }


        public void UnregisterSuspendClient( IPrinterSuspendClient client )
        {
            State.Get.ActiveObject.Schedule
            (
                () => 
                {
                    // The argument is not compared with the stored suspend client; whichever one
                    // is stored gets cleared.
                    State.Get.InnerData.SuspendClient = null;
                }
            );
        }
    }
}
