/*
 * Resets the FPGA of the actor's product and, for an internal destination, reconnects to the
 * device afterwards. DoWork picks the reset path: switch-family products go through SwitchFpga or
 * a switch reset command, while other boards use a register-bit reset or a micro-controller task.
 * Exceptions thrown during the reset are logged as a warning and not rethrown. Non-internal
 * destinations then only wait five seconds. A switch I/O card reset keeps the product. In every
 * other case the product is removed from the view model and found again by its unique ID and
 * serial number.
 */
using System;
using System.ComponentModel;
using System.Threading;

using ObvaVo.SydaLix.ViewModel;


namespace ObvaVo.Actions
{
    public class ActionCommandResetFPGA : ScriptAction
    {
        #region Constants

        /// <summary>
        /// Micro-controller register that holds the reset bit.
        /// </summary>
        protected const short ResetAddress = 0x0200;

        /// <summary>
        /// Bit that is ORed into the value read from ResetAddress.
        /// </summary>
        protected const byte ResetFlag = 0x02;
        #endregion
        #region Properties

        /// <summary>
        /// View model used after the reset to remove the old product and connect to it again.
        /// </summary>
        public ValvalinViewModel Mvm { get; protected set; }

        public override string Name
        {
            get { return "Reset FPGA"; }
        }

        public override string Description
        {
            get { return "Reset the FPGA"; }
        }

        /// <summary>
        /// The three register commands are kept as properties so their logs and values can still be
        /// read after ResetOldWay has run.
        /// </summary>
        public MicroControllerReadCommand ReadRegisterValue { get; protected set; }

        public MicroControllerWriteCommand WriteRegisterValue { get; protected set; }

        public MicroControllerWriteCommand RestoreRegisterValue { get; protected set; }

        /// <summary>
        /// The actor assigned to the task
        /// </summary>
        public Actor Actor { get;  set; }

        public EDestination Destination { get; set; }

        public int IoCardIndex { get; set; }

        /// <summary>
        /// The constructor sets this to false, so it only becomes true when a caller sets it; when
        /// true it takes priority over IoCardIndex on switch products.
        /// </summary>
        public bool PrepareIoCard { get; set; }


        /// <summary>
        /// Passed straight to the first ConnectTo call in DoWork.
        /// </summary>
        public bool AlternateSearch { get; set; }

        #endregion

        #region Constructors

        public ActionCommandResetFPGA(ValvalinViewModel mvm, Actor actor, EDestination destination, int ioCardIndex, BackgroundWorker worker, bool alternateSearch=false) : base(worker)
        {
            Mvm = mvm;
            Actor = actor;
            Destination = destination;
            IoCardIndex = ioCardIndex;
            PrepareIoCard = false;
            AlternateSearch = alternateSearch;
        }

        #endregion


        /// <summary>
        /// This is to be used on boards with version 9 (or 8) and lower only.
        /// </summary>
        private  bool ResetOldWay()
        {
            // Resets the reported progress to 0 before the reset starts.
            Worker.ReportProgress(0);

            // Warning: the Reset command does not return anything. It just sends one.
           Extensions.ReportLog(Worker, "USB", LogEntryStatus.Ok, "Resetting (reconfig) FPGA");

            // Reads one byte from the reset register so the other bits can be kept. For example,
            // 0x05 becomes 0x07 once ResetFlag is ORed in.
            ReadRegisterValue = new MicroControllerReadCommand(Actor.Product, ResetAddress, 1);
            ReadRegisterValue.Compile();
            ReadRegisterValue.Execute();

            Extensions.ReportLog(Worker, "USB", LogEntryStatus.Ok, ReadRegisterValue.TxtLog);

            var oldValue = ReadRegisterValue.RegisterValue;
            var newValue = (byte)(ReadRegisterValue.RegisterValue | ResetFlag);

            WriteRegisterValue = new MicroControllerWriteCommand(Actor.Product, ResetAddress, new[] { newValue });
            WriteRegisterValue.Compile();
            // The write is given a 10-second wait. The restore command is built and compiled
            // before the write executes, so it is ready to send without reading the register
            // again.
            WriteRegisterValue.WaitOverride = 10000; // giving some wait time until the device is reset
            RestoreRegisterValue = new MicroControllerWriteCommand(Actor.Product, ResetAddress, new[] { oldValue });
            RestoreRegisterValue.Compile();
            WriteRegisterValue.Execute();

            Extensions.ReportLog(Worker, "USB", LogEntryStatus.Ok, WriteRegisterValue.TxtLog);

            // If External board, also need to flush the RestoreRegisterValue
            if (Destination == EDestination.External)
            {
                // The old value is written back only for External boards; other destinations keep
                // the reset bit that was written.
                RestoreRegisterValue.Execute();
                Extensions.ReportLog(Worker, "USB", LogEntryStatus.Ok, RestoreRegisterValue.TxtLog);
            }

            // Always returns false; DoWork does not use the result.
            return false;
        }

        /// <summary>
        /// Should be used with any board 9.1 (and higher)
        /// </summary>
        /// <returns></returns>
        private bool ResetNewWay()
        {
            // Sends the ResetCpld task with three zero payload bytes to the micro-controller
            // interface.
            var cmd = new VoyagerCommand(Actor.Product, ECommInterfaces.MicroControllerInterface, (byte)EMcTasks.ResetCpld, new byte[3]);
            cmd.Compile();
            cmd.Execute();

            // Always returns false, so DoWork always goes on to call ResetOldWay after this.
            return false;
        }


        protected override void DoWork()
        {
            // With no product there is nothing to reset; the method returns without setting
            // Success.
            if (Actor.Product == null)
            {
                Extensions.ReportLog(Worker, "A-Scripts", LogEntryStatus.Error, "Unable to reset FPGA: No device assigned (product = null).");
                return;
            }

            // The UID and serial number are captured now because Actor.Product is set to null
            // before reconnecting, and ConnectTo needs both values.
            var uid = Actor.Product.UniqueID;
            var serialNumber = Actor.Product.SerialNumber.SerialNumberString;
            try
            {
                if (Actor.Product.IsSwitchFamily)
                {
                    Extensions.ReportLog(Worker, "USB", LogEntryStatus.Ok, "Reset with 4000 milliseconds wait override and 1 second sleep after.");
                    // Collects the log text written by the SwitchFpga calls; it is reported once
                    // all branches have finished.
                    var txt = "";
                    if (PrepareIoCard)
                    {
                        SwitchFpga.PrepareIoCard(Actor.Product, IoCardIndex, ref txt);
                    }
                    else if (this.IoCardIndex > 0)
                    {
                        // A positive card index power-resets only that I/O card.
                        SwitchFpga.PowerReset(Actor.Product, IoCardIndex, ref txt);
                    }
                    else
                    {
                        // older firmware is reset by power, newer firmware with the reset command
                        if (Actor.Product.FirmwareVersion.Build <= 9)
                            SwitchFpga.PowerReset(Actor.Product, 0, ref txt);
                        else
                        {
                            // Switch firmware with a build number above 9 is reset with a
                            // dedicated switch command instead of a power reset.
                            var c = new SwitchResetSwitchCommand(Actor.Product);
                            c.Compile();
                            c.Execute();
                            Extensions.ReportLog(Worker, "Action", LogEntryStatus.Ok, c.TxtLog);

                        }
                    }

                    Extensions.ReportLog(Worker, "USB", LogEntryStatus.Ok, txt);
                }
                else
                {
                    if (Destination == EDestination.External)
                    {
                        ResetOldWay();
                        
                    }
                    else
                    {   // Boards differ in how they reset the FPGA, so both
                        // ways of resetting are tried: the new way first.
                        var bypass = ResetNewWay();

                        // When the new way did not reset the device,
                        // fall back to the old way.
                        if (!bypass)
                            ResetOldWay();


                    }
                }
            }
            catch (Exception ex)
            {
                // A lost connection is the expected outcome of a reset, so the error is logged as
                // a warning and execution carries on to the wait and reconnect steps.
                Extensions.ReportLog(Worker, "USB", LogEntryStatus.Warning, "Connection has been lost (expected behavior with Reset command) [{0}]", ex.Message);
            }


            // For non-internal destinations the method only waits 5 s and reports success.
            if (Destination != EDestination.Internal)
            {
                var sleep = 5000;
                Thread.Sleep(sleep);
                this.Success = true;
                return;
            }
            
            

            // Resetting one I/O card leaves the switch connected, so the existing product is kept.
            if (Actor.Product.IsSwitchFamily && IoCardIndex > 0)
            {
                this.Success = true;
                return;
            }
           
            // The stale product is removed from the view model and cleared from the actor before
            // reconnecting, so no reference to the old connection remains.
            Mvm.RemoveProduct(Actor.Product);
            Actor.Product = null;

            
            LandeNex product = null;

            // First attempt: find the device by UID and serial number. If that fails, a second
            // attempt searches by the switch role and UID. The actor receives the new product only
            // when one of the attempts succeeds.
            Success = Mvm.ConnectTo(Worker, uid, serialNumber, out product, AlternateSearch);
            if (!Success)
                Success = Mvm.ConnectTo(Worker, Actor.ERole.Switch, uid, out product);

            if(Success)
                Actor.Product = product;
        }
    }

    /// <summary>
    /// Tasks of the micro-controller interface, after its Read (0x00) and Write (0x01).
    /// </summary>
    public enum EMcTasks : byte
    {
        /// <summary>
        /// Task byte sent by ResetNewWay.
        /// </summary>
        ResetCpld = 0x02,
    }
}
