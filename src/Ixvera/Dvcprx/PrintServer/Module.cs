/*
 * Runs the module's lifecycle phases on one shared worker queue. Init creates the shared State,
 * whose worker every later phase schedules on, and then builds the Server there. Register and
 * Start use that Server and the attached client, and Terminate unregisters the server and clears
 * State. Each phase calls its Confirm method only from inside the scheduled action, so the base
 * hears of completion after the work has run on the worker.
 */
using Ixvera.IFace.AO;
using Ixvera.IFace.Pri2;
using Ixvera.IFace.Proxy;
using Ixvera.IFace.PrintI;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.PrintServer
{
    public class Module : Ixvera.IFace.Pri2.Module
    {
        Server Server;

        public Module() : base( Defines.ModuleName )
        {
        }

        protected override void Init()
        {
            // State is set synchronously before anything is scheduled, because
            // State.Get.ActiveObject is the queue that this and every later call goes through.
            State.Get = new State();
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    Server = new Server();
                    ConfirmInit();
                }
            );
        }

        protected override void Register()
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    Server.Register();
                    ConfirmRegister();
                }
            );
        }

        protected override void Start()
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    State.Inner inner = State.Get.InnerData;

                    // Start expects a client to be attached by now; Server.RegisterClient stores
                    // it on the worker.
                    Dus.Assert( inner.DeviceClient != null );

                    // The client, if one is still attached, is told again that the device is
                    // connected 20000 ms after start, on the worker thread.
                    State.Get.DelayedSchedule( 20000, 
                        () => inner.DeviceClient?.Connected() 
                    );

                    ConfirmStart();
                }
            );
        }

        protected override void Terminate()
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    Server.Unregister();
                    // Once State.Get is null, any DelayedSchedule timer still pending drops its
                    // action, since the timer looks up Get only when it fires.
                    Server = null;

                    State.Get = null;

                    ConfirmTerminate();
                }
            );
        }
    }
}
