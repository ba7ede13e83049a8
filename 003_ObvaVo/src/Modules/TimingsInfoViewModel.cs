/*
 * Keeps EDID and timing data for the current product and refreshes it on request. The Show* flags
 * are worked out from Mvm.CurrentProduct each time they are read. Whenever the main view model
 * reports a CurrentProduct change, they are announced again and SelectedTimingsTab is reset. The
 * Refresh command reads EDID and timings from the product on a BackgroundWorker thread and reports
 * each step as progress and log text. Only the completion handler copies the product's EDID and
 * timing objects into this view model's bindable properties. IsBusy and ProgressStatus, inherited
 * from MagUiModule, bracket each refresh.
 */
using System.Linq;
using ObvaVo.SydaLix.ViewModel;
using System.Windows.Input;
using System.ComponentModel;

namespace ObvaVo.Modules
{
    public class TimingsInfoViewModel : MagUiModule
    {
        /// <summary>
        /// These flags have no backing state and are recomputed from Mvm.CurrentProduct on every
        /// read. Bindings see a change only when the CurrentProduct handler in the constructor
        /// raises their names. ShowEdid is true for either family, ShowRX only for IsRubyFamily and
        /// ShowTX only for IsTitanFamily, and all are false while no product is set.
        /// </summary>
        public bool ShowEdid { get { return Mvm.CurrentProduct != null && (Mvm.CurrentProduct.IsRubyFamily || Mvm.CurrentProduct.IsTitanFamily); } }
        public bool ShowRX { get { return Mvm.CurrentProduct != null && Mvm.CurrentProduct.IsRubyFamily; } }

        private bool _ShowTX { get; set; }
        public bool ShowTX { get { return Mvm.CurrentProduct != null && Mvm.CurrentProduct.IsTitanFamily; } }

        private int _SelectedTimingsTab { get; set; }
        /// <summary>
        /// The view chooses the tab index, and the constructor resets it on each product change.
        /// The setter raises a notification even when the value is unchanged.
        /// </summary>
        public int SelectedTimingsTab
        {
            get { return _SelectedTimingsTab; }
            set
            {
                _SelectedTimingsTab = value;
                NotifyPropertyChanged("SelectedTimingsTab");
            }
        }

        /// <summary>
        /// Only the Refresh completion handler sets this, from product.VideoModule.OutputEdid, and
        /// only when the product has a VideoModule.
        /// </summary>
        private Edid _OutputEdid { get; set; }
        public Edid OutputEdid
        {
            get { return _OutputEdid; }
            set
            {
                _OutputEdid = value;
                NotifyPropertyChanged("OutputEdid");
            }
        }

        /// <summary>
        /// Refresh fills these three only for IsTitanFamily products that have TimingsInfo. For
        /// other products they keep whatever an earlier refresh left in them.
        /// </summary>
        private ModeSpecificTimings _SiliconImageTimings { get; set; }
        public ModeSpecificTimings SiliconImageTimings
        {
            get { return _SiliconImageTimings; }
            set
            {
                _SiliconImageTimings = value;
                NotifyPropertyChanged("SiliconImageTimings");
            }
        }
        private ModeSpecificTimings _FPGATimings { get; set; }
        public ModeSpecificTimings FPGATimings
        {
            get { return _FPGATimings; }
            set
            {
                _FPGATimings = value;
                NotifyPropertyChanged("FPGATimings");
            }
        }
        private ModeSpecificTimings _OutputPatternTimings { get; set; }
        public ModeSpecificTimings OutputPatternTimings
        {
            get { return _OutputPatternTimings; }
            set
            {
                _OutputPatternTimings = value;
                NotifyPropertyChanged("OutputPatternTimings");
            }
        }

        /// <summary>
        /// Refresh fills these three only for IsRubyFamily products that have TimingsInfo. A
        /// product in both families fills all six timing properties.
        /// </summary>
        private ModeSpecificTimings _InputTimings { get; set; }
        public ModeSpecificTimings InputTimings
        {
            get { return _InputTimings; }
            set
            {
                _InputTimings = value;
                NotifyPropertyChanged("InputTimings");
            }
        }
        private ModeSpecificTimings _OutputTimings { get; set; }
        public ModeSpecificTimings OutputTimings
        {
            get { return _OutputTimings; }
            set
            {
                _OutputTimings = value;
                NotifyPropertyChanged("OutputTimings");
            }
        }
        private ModeSpecificTimings _ReceivedOutputPatternTimings { get; set; }
        public ModeSpecificTimings ReceivedOutputPatternTimings
        {
            get { return _ReceivedOutputPatternTimings; }
            set
            {
                _ReceivedOutputPatternTimings = value;
                NotifyPropertyChanged("ReceivedOutputPatternTimings");
            }
        }

        public TimingsInfoViewModel(ValvalinViewModel mvm, MagUiModule parent, EMagUIModule moduleID, bool isSelected, bool isExpanded)
            : base(mvm, parent, moduleID, isSelected, isExpanded)
        {
            // Raises the computed flags so bindings read them again, then picks the first tab the
            // product supports. A Ruby-family product gives 0, a Titan-only product gives 1, and
            // no product or neither family gives 2. ShowRX and ShowTX are read after
            // CurrentProduct has changed, so they reflect the new product.
            Mvm.PropertyChanged += new PropertyChangedEventHandler(
                (s, arg) => {
                    if (arg.PropertyName == "CurrentProduct")
                    {
                        NotifyPropertyChanged("ShowEdid");
                        NotifyPropertyChanged("ShowRX");
                        NotifyPropertyChanged("ShowTX");
                        SelectedTimingsTab = ShowRX ? 0 : ShowTX ? 1 : 2;
                    }
                });
        }

        #region ICommands
        private RelayCommand _Refresh;
        public ICommand Refresh
        {
            get
            {
                // The command is created on the first read and then reused, so every binding
                // shares one RelayCommand instance.
                if (_Refresh == null)
                {
                    _Refresh = new RelayCommand(
                        param =>
                        {
                            Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, "Refreshing timings info");
                            // The busy flag and zeroed progress are set on the calling thread
                            // before the worker starts. The completion handler is the only place
                            // that clears them.
                            IsBusy = true;
                            ProgressStatus = 0;

                            // A new worker is built on each execution, with its own DoWork,
                            // ProgressChanged and RunWorkerCompleted handlers.
                            BackgroundWorker asyncReset = new BackgroundWorker();
                            asyncReset.WorkerReportsProgress = true;
                            asyncReset.DoWork += new DoWorkEventHandler(
                                (s, arg) =>
                                {
                                    // The product is the argument passed to RunWorkerAsync when
                                    // the command ran, so a later CurrentProduct change does not
                                    // switch devices partway through. A null argument returns with
                                    // Result left null, and the completion handler reports that as
                                    // an incomplete operation.
                                    LandeNex product = (LandeNex)arg.Argument;
                                    if (product == null)
                                        return;

                                    if (product.IsRubyFamily || product.IsTitanFamily) //Those products are the one supporting Timings info command retrieving from FPGA
                                    {
                                        // EDID is read only when a video module exists and is not
                                        // ValvalinAnalogTx. Each device step has its own try/catch
                                        // that turns an exception into a 100% progress message. A
                                        // failing step therefore neither stops the steps after it
                                        // nor reaches arg.Error.
                                        if (product.VideoModule != null && !(product.VideoModule is ValvalinAnalogTx))
                                        {
                                            try
                                            {
                                                asyncReset.ReportProgress(0, "Retrieving EDID via DDC...");

                                                // When UpdateOutputEdid returns false, that is a
                                                // normal outcome reported as warning text, not an
                                                // exception.
                                                if (product.VideoModule.UpdateOutputEdid(asyncReset))
                                                    asyncReset.ReportProgress(100, "EDID retrieved.");
                                                else
                                                    asyncReset.ReportProgress(100, "Warning: No DDC detected (VGA/DVI or HDMI monitor plugged?)");
                                            }
                                            catch (System.Exception ex)
                                            {
                                                asyncReset.ReportProgress(100, string.Format("Unable to get EDID via DDC: {0}", ex.Message));
                                            }
                                        }
                                        if (product.TimingsInfo != null)
                                        {
                                            try
                                            {
                                                asyncReset.ReportProgress(0, "Retrieving FPGA timings...");

                                                product.TimingsInfo.UpdateTimings(asyncReset);

                                                asyncReset.ReportProgress(100, "FGPA timings retrieved.");
                                            }
                                            catch (System.Exception ex)
                                            {
                                                asyncReset.ReportProgress(100, string.Format("Unable to get timings: corrupted data", ex.Message));
                                            }

                                            // The extra SiliconImageTimings read runs only for
                                            // IsTitanFamily products. It sits inside the
                                            // TimingsInfo null check, so it also needs
                                            // TimingsInfo.
                                            if (product.IsTitanFamily)
                                            {
                                                try
                                                {
                                                    if (!(product.VideoModule is ValvalinAnalogTx)) //Analog tx doesn't have the silicon image chip (so we skip it)
                                                    {
                                                        asyncReset.ReportProgress(0, "Retrieving Silicon image timings...");

                                                        product.TimingsInfo.UpdateSiliconImageTimings(asyncReset);

                                                        asyncReset.ReportProgress(100, "SI info retrieved.");
                                                    }
                                                    else
                                                        asyncReset.ReportProgress(100, "Video TX-Analog doesn't use the Silicon (skipping)");
                                                }
                                                catch (System.Exception ex)
                                                {
                                                    asyncReset.ReportProgress(100, string.Format("Unable to get timings from SI chip: corrupted data", ex.Message));
                                                }
                                            }
                                        }
                                    }
                                    // Passing the product back through Result lets the completion
                                    // handler read the updated data without reading
                                    // Mvm.CurrentProduct again.
                                    arg.Result = product;
                                });
                            asyncReset.ProgressChanged += new ProgressChangedEventHandler(
                                (s, arg) =>
                                {
                                    // BackgroundWorker raises this on the synchronization context
                                    // captured by RunWorkerAsync, normally the UI thread when the
                                    // command runs from the UI, so the property and logger updates
                                    // happen there. A string is wrapped in an Ok LogEntry, and a
                                    // LogEntry is logged as it is. Any other state only moves the
                                    // progress value.
                                    ProgressStatus = arg.ProgressPercentage;
                                    if (arg.UserState is string)
                                    {
                                        Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, (string)arg.UserState);
                                    }
                                    else if (arg.UserState is LogEntry)
                                    {
                                        Mvm.Logger.Log = arg.UserState as LogEntry;
                                    }
                                });
                            asyncReset.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                                (s, arg) =>
                                {
                                    // Busy and progress are reset before any outcome check, so
                                    // every path, including the early returns, leaves the module
                                    // idle.
                                    ProgressStatus = 0;
                                    IsBusy = false;
                                    // Error and Cancelled are checked before Result, because
                                    // reading RunWorkerCompletedEventArgs.Result throws when the
                                    // operation failed or was cancelled. DoWork's try blocks catch
                                    // exceptions thrown inside them. Only code outside them, such
                                    // as the argument cast, can reach this path.
                                    if (arg.Error != null)
                                    {
                                        Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Error, "An error occured: {0}", arg.Error.Message);
                                        return;
                                    }
                                    if (arg.Cancelled)
                                    {
                                        Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Error, "Operation cancelled: {0}", arg.Error.Message);
                                        return;
                                    }
                                    if (!(arg.Result is LandeNex))
                                    {
                                        Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Error, "Timings operation incomplete");
                                        return;
                                    }
                                    LandeNex product = (LandeNex)arg.Result;
                                    if (product.VideoModule != null)
                                        OutputEdid = product.VideoModule.OutputEdid;
                                    // The properties are assigned here rather than in DoWork, so
                                    // their change notifications come from the same context as
                                    // ProgressChanged. Each family copies its own three timing
                                    // objects from TimingsInfo.
                                    if (product.IsTitanFamily && product.TimingsInfo != null)
                                    {
                                        SiliconImageTimings = product.TimingsInfo.SiliconImageTimings;
                                        FPGATimings = product.TimingsInfo.FPGATimings;
                                        OutputPatternTimings = product.TimingsInfo.OutputPatternTimings;
                                    }
                                    if (product.IsRubyFamily && product.TimingsInfo != null)
                                    {
                                        InputTimings = product.TimingsInfo.InputTimings;
                                        OutputTimings = product.TimingsInfo.OutputTimings;
                                        ReceivedOutputPatternTimings = product.TimingsInfo.ReceivedOutputPatternTimings;
                                    }
                                    Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, "Timings info retrieved!");
                                });

                            // Starts the worker with the product as it is at execution time.
                            // DoWork receives it as arg.Argument.
                            asyncReset.RunWorkerAsync(Mvm.CurrentProduct);
                        },
                        param =>
                        {
                            // The command is enabled whenever a product is selected, since the
                            // device reads in DoWork need that product.
                            return Mvm.CurrentProduct != null;
                        }
                    );
                }
                return _Refresh;
            }
        }
        #endregion
    }
}
