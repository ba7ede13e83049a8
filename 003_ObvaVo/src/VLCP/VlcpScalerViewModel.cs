/*
 * Exposes a scaler module's state to data bindings, turning raw scaling registers on a 65536-based
 * scale into whole percentages and LED codes into color names. Property setters only write into
 * Scaler and raise change notifications; FadeOut and Auto also run Apply with a command.
 * ApplyCommand does the device work. On first use it refreshes once, then sends any name that
 * parses as an EScalerCommand directly. Other names run steps that set registers, send a command,
 * wait SleepTime and refresh. RefreshProperties copies the mode list when needed and re-raises a
 * notification for every bound property, so the UI rereads Scaler.
 */
using System.ComponentModel;
using System.Linq;
namespace ObvaVo.VLCP
{
    public class VlcpScalerViewModel : VlcpModuleViewModel
    {
        /// <summary>
        /// Milliseconds passed to Thread.Sleep between sending a command and the Refresh that reads
        /// the result back.
        /// </summary>
        private int SleepTime = 200;
        /// <summary>
        /// Set after SaveUserMode reloads SupportedModes, so the next RefreshProperties recopies
        /// AvailableModes even though it is not empty; RefreshProperties clears it again.
        /// </summary>
        private bool RebuildModeList = false;
        /// <summary>
        /// Assigned only in the constructor, and only when device.Video is a VlcpScalerModule;
        /// every property below reads and writes through it.
        /// </summary>
        protected VlcpScalerModule Scaler { get; set; }

        public string Version { get { return this.Scaler.ScalerVersion; } }
        /// <summary>
        /// Unlike Auto, the setter sends SetFadeOut on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool FadeOut
        {
            get { return this.Scaler.IsFadeOut; }
            set
            {
                this.Scaler.IsFadeOut = value;
                Apply.Execute(EScalerCommand.SetFadeOut);
            }
        }

        /// <summary>
        /// SetAuto is sent only when the flag really changes, so rebinding the same value issues no
        /// command.
        /// </summary>
        public bool Auto
        {
            get { return this.Scaler.IsModeAuto; }
            set
            {
                if (this.Scaler.IsModeAuto != value)
                {
                    this.Scaler.IsModeAuto = value;
                    Apply.Execute(EScalerCommand.SetAuto);
                }
            }
        }
        /// <summary>
        /// The raw preset is 100 plus 5 per step, and this exposes the step. A raw 115 reads as
        /// (115 - 100) / 5 = 3, and setting 3 stores 115; 0 and 100 map to each other. The setter
        /// only stores the value; the "ZoomPreset" command in ApplyCommand is what sends it.
        /// </summary>
        public int ZoomPreset
        {
            get { return (this.Scaler.ZoomPreset == 100 ? 0 : (this.Scaler.ZoomPreset - 100) / 5); }
            set
            {
                if (value == 0)
                    this.Scaler.ZoomPreset = 100;
                else
                    this.Scaler.ZoomPreset = (value * 5) + 100;
                NotifyPropertyChanged("ZoomPreset");
            }
        }

        /// <summary>
        /// The raw register is a fraction of 64 * 1024 = 65536, shown as a truncated percentage,
        /// and raw 0 reads as 100. For example, raw 49152 gives 49152 * 100 / 64 / 1024 = 75, and
        /// setting 75 stores 75 * 65536 / 100 = 49152. Setting 100 stores 0 rather than 65536.
        /// </summary>
        public int HShrink
        {
            get
            {
                return (this.Scaler.HShrink == 0) ? 100 : this.Scaler.HShrink * 100 / 64 / 1024;
            }
            set
            {
                if (this.Scaler.HShrink != value)
                {
                    if (value == 100)
                        this.Scaler.HShrink = 0;
                    else
                        this.Scaler.HShrink = value * 64 * 1024 / 100;

                    // Both names are raised so the formatted text bound to HShrinkPercent updates
                    // along with the number.
                    NotifyPropertyChanged("HShrink");
                    NotifyPropertyChanged("HShrinkPercent");
                }
            }
        }
        public string HShrinkPercent
        {
            get { return string.Format("{0}%", HShrink); }
        }

        /// <summary>
        /// Uses the same 65536-based scale as HShrink but with no special case, so raw 0 reads as
        /// 0. Raw 32768 reads as 50, and setting 50 stores 32768.
        /// </summary>
        public int HOffset
        {
            get { return this.Scaler.HOffset * 100 / 64 / 1024; }
            set
            {
                if (this.Scaler.HOffset != value)
                {
                    this.Scaler.HOffset = value * 64 * 1024 / 100;
                    NotifyPropertyChanged("HOffset");
                    NotifyPropertyChanged("HOffsetPercent");
                }
            }
        }
        /// <summary>
        /// Shows the percentage right-aligned to width 3, then the raw register; raw 32768 gives "
        /// 50%, 32768".
        /// </summary>
        public string HOffsetPercent
        {
            get { return string.Format("{0,3:0}%, {1}", HOffset, this.Scaler.HOffset); }
        }

        /// <summary>
        /// Uses the same mapping as HShrink: raw 0 reads as 100, and setting 100 stores 0.
        /// </summary>
        public int HZoom
        {
            get
            {
                return (this.Scaler.HZoom == 0) ? 100 : this.Scaler.HZoom * 100 / 64 / 1024;
            }
            set
            {
                if (this.Scaler.HZoom != value)
                {
                    if (value == 100)
                        this.Scaler.HZoom = 0;
                    else
                        this.Scaler.HZoom = value * 64 * 1024 / 100;

                    NotifyPropertyChanged("HZoom");
                    NotifyPropertyChanged("HZoomPercent");
                }
            }
        }
        /// <summary>
        /// Shows the inverse of HZoom as a magnification. Raw 0x8000 gives HZoom 50, so 1 / 0.5 *
        /// 100 = "200%". HZoom is 0 only for raw values 1 to 655, because of integer truncation. In
        /// that case "MAX" is returned and the division by zero is avoided.
        /// </summary>
        public string HZoomPercent
        {
            get
            {
                if (HZoom == 0)
                    return "MAX";
                else
                    return string.Format("{0,3:0}%", ((double)1 / ((double)HZoom / 100)) * 100);
            }
        }

        /// <summary>
        /// Uses the same scale as HOffset, with raw 0 reading as 0 and no special case at 100.
        /// </summary>
        public int HPan
        {
            get { return this.Scaler.HPan * 100 / 64 / 1024; }
            set
            {
                if (this.Scaler.HPan != value)
                {
                    this.Scaler.HPan = value * 64 * 1024 / 100;
                    NotifyPropertyChanged("HPan");
                    NotifyPropertyChanged("HPanPercent");
                }
            }
        }
        /// <summary>
        /// Uses the same layout as HOffsetPercent: a width-3 percentage, then the raw register
        /// after a comma.
        /// </summary>
        public string HPanPercent
        {
            get { return string.Format("{0,3:0}%, {1}", HPan, this.Scaler.HPan); }
        }

        /// <summary>
        /// Vertical counterpart of HShrink: 65536-based percentage, raw 0 reads as 100, and setting
        /// 100 stores 0.
        /// </summary>
        public int VShrink
        {
            get
            {
                return (this.Scaler.VShrink == 0) ? 100 : this.Scaler.VShrink * 100 / 64 / 1024;
            }
            set
            {
                if (this.Scaler.VShrink != value)
                {
                    if (value == 100)
                        this.Scaler.VShrink = 0;
                    else
                        this.Scaler.VShrink = value * 64 * 1024 / 100;

                    NotifyPropertyChanged("VShrink");
                    NotifyPropertyChanged("VShrinkPercent");
                }
            }
        }
        public string VShrinkPercent
        {
            get { return string.Format("{0}%", VShrink); }
        }

        /// <summary>
        /// Vertical counterpart of HOffset, on the same scale with no special cases.
        /// </summary>
        public int VOffset
        {
            get { return this.Scaler.VOffset * 100 / 64 / 1024; }
            set
            {
                if (this.Scaler.VOffset != value)
                {
                    this.Scaler.VOffset = value * 64 * 1024 / 100;
                    NotifyPropertyChanged("VOffset");
                    NotifyPropertyChanged("VOffsetPercent");
                }
            }
        }
        /// <summary>
        /// Differs from HOffsetPercent by putting the raw register in parentheses; raw 16384 gives
        /// " 25% (16384)".
        /// </summary>
        public string VOffsetPercent
        {
            get { return string.Format("{0,3:0}% ({1})", VOffset, this.Scaler.VOffset); }
        }

        /// <summary>
        /// Vertical counterpart of HZoom: raw 0 reads as 100, and setting 100 stores 0.
        /// </summary>
        public int VZoom
        {
            get
            {
                return (this.Scaler.VZoom == 0) ? 100 : this.Scaler.VZoom * 100 / 64 / 1024;
            }
            set
            {
                if (this.Scaler.VZoom != value)
                {
                    if (value == 100)
                        this.Scaler.VZoom = 0;
                    else
                        this.Scaler.VZoom = value * 64 * 1024 / 100;

                    NotifyPropertyChanged("VZoom");
                    NotifyPropertyChanged("VZoomPercent");
                }
            }
        }
        /// <summary>
        /// Inverts VZoom the same way HZoomPercent inverts HZoom, returning "MAX" when the
        /// truncated percentage is 0.
        /// </summary>
        public string VZoomPercent
        {
            get
            {
                if (VZoom == 0)
                    return "MAX";
                else
                    return string.Format("{0,3:0}%", ((double)1 / ((double)VZoom / 100)) * 100);
            }
        }

        /// <summary>
        /// Vertical counterpart of HPan, on the same 65536-based scale.
        /// </summary>
        public int VPan
        {
            get { return this.Scaler.VPan * 100 / 64 / 1024; }
            set
            {
                if (this.Scaler.VPan != value)
                {
                    this.Scaler.VPan = value * 64 * 1024 / 100;
                    NotifyPropertyChanged("VPan");
                    NotifyPropertyChanged("VPanPercent");
                }
            }
        }
        public string VPanPercent
        {
            get { return string.Format("{0,3:0}% ({1})", VPan, this.Scaler.VPan); }
        }

        public string ProgMode { get { return this.Scaler.ProgMode; } }
        /// <summary>
        /// Negative values are dropped, so an index of -1 never reaches CurrentMode. Setting only
        /// stores the index; the "ApplyMode" command sends it.
        /// </summary>
        public int ModeIndex
        {
            get { return this.Scaler.CurrentMode; }
            set
            {
                if (value < 0) return;
                // Select From UI
                this.Scaler.CurrentMode = value;
                NotifyPropertyChanged("ModeIndex");
            }
        }
        /// <summary>
        /// This and the timing properties below only store into Scaler and notify; no command is
        /// issued from these setters.
        /// </summary>
        public int HDisp
        {
            get { return this.Scaler.HDisp; }
            set
            {
                this.Scaler.HDisp = value;
                NotifyPropertyChanged("HDisp");
            }
        }
        public int VDisp
        {
            get { return this.Scaler.VDisp; }
            set
            {
                this.Scaler.VDisp = value;
                NotifyPropertyChanged("VDisp");
            }
        }
        public int HSyncStart
        {
            get { return this.Scaler.HSync_Start; }
            set
            {
                this.Scaler.HSync_Start = value;
                NotifyPropertyChanged("HSyncStart");
            }
        }
        public int VSyncStart
        {
            get { return this.Scaler.VSync_Start; }
            set
            {
                this.Scaler.VSync_Start = value;
                NotifyPropertyChanged("VSyncStart");
            }
        }
        public int HSyncEnd
        {
            get { return this.Scaler.HSync_End; }
            set
            {
                this.Scaler.HSync_End = value;
                NotifyPropertyChanged("HSyncEnd");
            }
        }
        public int VSyncEnd
        {
            get { return this.Scaler.VSync_End; }
            set
            {
                this.Scaler.VSync_End = value;
                NotifyPropertyChanged("VSyncEnd");
            }
        }
        public int HTotal
        {
            get { return this.Scaler.HTotal; }
            set
            {
                this.Scaler.HTotal = value;
                NotifyPropertyChanged("HTotal");
            }
        }
        public int VTotal
        {
            get { return this.Scaler.VTotal; }
            set
            {
                this.Scaler.VTotal = value;
                NotifyPropertyChanged("VTotal");
            }
        }
        /// <summary>
        /// Only the exact, case-sensitive string "Negative" stores 0; any other string, null
        /// included, stores 1. The getter returns the stored value's ToString.
        /// </summary>
        public string HPol
        {
            get { return this.Scaler.HPol.ToString(); }
            set
            {
                if (string.Compare(value, "Negative") == 0)
                    this.Scaler.HPol = 0;
                else
                    this.Scaler.HPol = 1;
                NotifyPropertyChanged("HPol");
            }
        }
        /// <summary>
        /// Uses the same mapping as HPol: "Negative" stores 0 and everything else stores 1.
        /// </summary>
        public string VPol
        {
            get { return this.Scaler.VPol.ToString(); }
            set
            {
                if (string.Compare(value, "Negative") == 0)
                    this.Scaler.VPol = 0;
                else
                    this.Scaler.VPol = 1;
                NotifyPropertyChanged("VPol");
            }
        }
        public int PClk
        {
            get { return this.Scaler.PClk; }
            set
            {
                this.Scaler.PClk = value;
                NotifyPropertyChanged("PClk");
            }
        }
        /// <summary>
        /// Only the exact string "Progressive" stores 0; any other value stores 1.
        /// </summary>
        public string Interlaced
        {
            get { return this.Scaler.Interlaced.ToString(); }
            set
            {
                if (string.Compare(value, "Progressive") == 0)
                    this.Scaler.Interlaced = 0;
                else
                    this.Scaler.Interlaced = 1;
                NotifyPropertyChanged("Interlaced");
            }
        }

        /// <summary>
        /// Maps the left LED code to a color name: 1 is green, 2 red and 3 orange. Both 0 and any
        /// unknown code give "Transparent".
        /// </summary>
        public string F1BrushColor
        {
            get
            {
                switch (this.Scaler.LeftLED)
                {
                    case 0:
                        return "Transparent";
                    case 1:
                        return "Green";
                    case 2:
                        return "Red";
                    case 3:
                        return "Orange";
                    default:
                        return "Transparent";
                }
            }
        }
        /// <summary>
        /// Uses the same code-to-color mapping as F1BrushColor, applied to MiddleLED.
        /// </summary>
        public string F2BrushColor
        {
            get
            {
                switch (this.Scaler.MiddleLED)
                {
                    case 0:
                        return "Transparent";
                    case 1:
                        return "Green";
                    case 2:
                        return "Red";
                    case 3:
                        return "Orange";
                    default:
                        return "Transparent";
                }
            }
        }
        /// <summary>
        /// Uses the same code-to-color mapping as F1BrushColor, applied to RightLED.
        /// </summary>
        public string F3BrushColor
        {
            get
            {
                switch (this.Scaler.RightLED)
                {
                    case 0:
                        return "Transparent";
                    case 1:
                        return "Green";
                    case 2:
                        return "Red";
                    case 3:
                        return "Orange";
                    default:
                        return "Transparent";
                }
            }
        }
        /// <summary>
        /// Starts empty and is filled from Scaler.SupportedModes only by RefreshProperties.
        /// </summary>
        public AsyncObservableCollection<string> AvailableModes { get; set; }

        public override string ModuleName
        {
            get { return "Scaler Module"; }
        }

        public override bool Supported
        {
            get { return this.Scaler.Supported; }
        }

        /// <summary>
        /// Scaler is set only if device.Video is a VlcpScalerModule. AvailableModes starts empty so
        /// the first RefreshProperties fills it.
        /// </summary>
        public VlcpScalerViewModel(VlcpViewModel vlcp, VlcpDeviceViewModel deviceVM, CoreModule device)
            : base(vlcp, deviceVM, device)
        {
            if (device.Video is VlcpScalerModule) Scaler = device.Video as VlcpScalerModule;
            AvailableModes = new AsyncObservableCollection<string>();
        }

        /// <summary>
        /// SupportedModes is cleared before Refresh, so the list is rebuilt by Refresh.
        /// AvailableModes is recopied only when it is empty or RebuildModeList is set.
        /// </summary>
        protected override void RefreshData(BackgroundWorker bw)
        {
            this.Scaler.SupportedModes.Clear();
            this.Scaler.Refresh(bw);
        }

        /// <summary>
        /// Any command name goes through this method. The first call refreshes Scaler so that
        /// commands act on state read from the device.
        /// </summary>
        protected override void ApplyCommand(string commandName, BackgroundWorker bw)
        {
            if (!Initialized)
            {
                this.Scaler.Refresh(bw);
                Initialized = true;
            }

            EScalerCommand command;
            // Enum.TryParse is case-sensitive and also accepts numeric strings. Any name that
            // parses is sent as that command and the switch is skipped, so switch case names must
            // not equal an EScalerCommand member name.
            if (System.Enum.TryParse(commandName, out command))
            {
                this.Scaler.ApplyCommand(command, bw);

                return; // done
            }

            switch (commandName)
            {
                // Sends the selected mode, waits SleepTime, then reads the resulting state back.
                case "ApplyMode":
                    {
                        this.Scaler.ApplyMode(bw);
                        System.Threading.Thread.Sleep(SleepTime);
                        this.Scaler.Refresh(bw);
                        break;
                    }
                // Saves the user mode, waits, then reloads SupportedModes and timings from the
                // scaler before asking whether to apply the saved mode.
                case "SaveUserMode":
                    {
                        bw.ReportLog("VLCP",
                                         LogEntryStatus.Ok,
                                         "Saving user mode to eeprom...");
                        this.Scaler.SaveUserMode(bw);
                        System.Threading.Thread.Sleep(SleepTime);
                        bw.ReportLog("VLCP",
                                         LogEntryStatus.Ok,
                                         "Refreshing mode list and video timings with values from Scaler");
                        this.Scaler.SupportedModes.Clear();
                        this.Scaler.Refresh(bw);
                        // Without this flag RefreshProperties would keep the old non-empty
                        // AvailableModes and never show the reloaded list.
                        RebuildModeList = true;
                        // The message box blocks until answered. Yes applies the user mode, waits
                        // and refreshes again; No leaves the saved mode unapplied.
                        System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show("Do you want to program new custom mode video timings in Scaler?", "SydaLix", System.Windows.MessageBoxButton.YesNo);
                        if (result == System.Windows.MessageBoxResult.Yes)
                        {
                            this.Scaler.ApplyUserMode(bw);
                            System.Threading.Thread.Sleep(SleepTime);
                            this.Scaler.Refresh(bw);
                        }
                        break;
                    }
                // No wait or Refresh follows this command.
                case "ShowEdidMode":
                    {
                        this.Scaler.ShowEdidMode(bw);
                        break;
                    }
                // Each of the four preset cases sends its own SetPresetMode command, waits
                // SleepTime and refreshes.
                case "ApplyPresetMode0":
                    {
                        this.Scaler.ApplyCommand(EScalerCommand.SetPresetMode0, bw);
                        System.Threading.Thread.Sleep(SleepTime);
                        this.Scaler.Refresh(bw);
                        break;
                    }
                case "ApplyPresetMode1":
                    {
                        this.Scaler.ApplyCommand(EScalerCommand.SetPresetMode1, bw);
                        System.Threading.Thread.Sleep(SleepTime);
                        this.Scaler.Refresh(bw);
                        break;
                    }
                case "ApplyPresetMode2":
                    {
                        this.Scaler.ApplyCommand(EScalerCommand.SetPresetMode2, bw);
                        System.Threading.Thread.Sleep(SleepTime);
                        this.Scaler.Refresh(bw);
                        break;
                    }
                case "ApplyPresetMode3":
                    {
                        this.Scaler.ApplyCommand(EScalerCommand.SetPresetMode3, bw);
                        System.Threading.Thread.Sleep(SleepTime);
                        this.Scaler.Refresh(bw);
                        break;
                    }
                // Steps CurrentMode forward, wrapping to 0 when the next index equals the mode
                // count. With 4 modes, index 3 gives 4 == 4, which becomes 0. The mode is then
                // applied, followed by a wait and a refresh.
                case "ScalerF1_Left":
                    {
                        int nextMode = this.Scaler.CurrentMode + 1;
                        if (nextMode == this.Scaler.SupportedModes.Count())
                        {
                            nextMode = 0;
                        }
                        this.Scaler.CurrentMode = nextMode;

                        this.Scaler.ApplyMode(bw);
                        System.Threading.Thread.Sleep(SleepTime);
                        this.Scaler.Refresh(bw);
                        break;
                    }
                // Writes IsModeAuto directly and sends SetAuto, bypassing the Auto property. No
                // Apply runs and no notification is raised here; the Refresh reads the state back.
                case "ScalerF1_Right":
                    {
                        this.Scaler.IsModeAuto = true;
                        this.Scaler.ApplyCommand(EScalerCommand.SetAuto, bw);
                        System.Threading.Thread.Sleep(SleepTime);
                        this.Scaler.Refresh(bw);
                        break;
                    }
                // Cycles through five scaling states, each with a single register at 0xC000 (75%
                // on the percentage scale): none, then HShrink, VZoom, VShrink, HZoom, and back to
                // none. The checks run in that order, and any state matching none of them jumps to
                // the HShrink step. Each step clears pan and offset, and only UpdateScaling is
                // sent, with no Refresh.
                case "ScalerF2_Left":
                    {
                        if (this.Scaler.HShrink == 0xC000 /* 49152 */)
                        {
                            this.Scaler.HShrink = 0x0000 /* 0 */;
                            this.Scaler.VShrink = 0x0000 /* 0 */;
                            this.Scaler.HPan = 0x0000 /* 0 */;
                            this.Scaler.VPan = 0x0000 /* 0 */;
                            this.Scaler.HOffset = 0x0000 /* 0 */;
                            this.Scaler.VOffset = 0x0000 /* 0 */;
                            this.Scaler.HZoom = 0x0000 /* 0 */;
                            this.Scaler.VZoom = 0xC000 /* 49152 */;
                        }
                        else
                        {
                            if (this.Scaler.VZoom == 0xC000 /* 49152 */)
                            {
                                this.Scaler.HShrink = 0x0000 /* 0 */;
                                this.Scaler.VShrink = 0xC000 /* 49152 */;
                                this.Scaler.HPan = 0x0000 /* 0 */;
                                this.Scaler.VPan = 0x0000 /* 0 */;
                                this.Scaler.HOffset = 0x0000 /* 0 */;
                                this.Scaler.VOffset = 0x0000 /* 0 */;
                                this.Scaler.HZoom = 0x0000 /* 0 */;
                                this.Scaler.VZoom = 0x0000 /* 0 */;
                            }
                            else if (this.Scaler.VShrink == 0xC000 /* 49152 */)
                            {
                                this.Scaler.HShrink = 0x0000 /* 0 */;
                                this.Scaler.VShrink = 0x0000 /* 0 */;
                                this.Scaler.HPan = 0x0000 /* 0 */;
                                this.Scaler.VPan = 0x0000 /* 0 */;
                                this.Scaler.HOffset = 0x0000 /* 0 */;
                                this.Scaler.VOffset = 0x0000 /* 0 */;
                                this.Scaler.HZoom = 0xC000 /* 49152 */;
                                this.Scaler.VZoom = 0x0000 /* 0 */;
                            }
                            else if (this.Scaler.HZoom == 0xC000 /* 49152 */)
                            {
                                this.Scaler.HShrink = 0x0000 /* 0 */;
                                this.Scaler.VShrink = 0x0000 /* 0 */;
                                this.Scaler.HPan = 0x0000 /* 0 */;
                                this.Scaler.VPan = 0x0000 /* 0 */;
                                this.Scaler.HOffset = 0x0000 /* 0 */;
                                this.Scaler.VOffset = 0x0000 /* 0 */;
                                this.Scaler.HZoom = 0x0000 /* 0 */;
                                this.Scaler.VZoom = 0x0000 /* 0 */;
                            }
                            else
                            {
                                this.Scaler.HShrink = 0xC000 /* 49152 */;
                                this.Scaler.VShrink = 0x0000 /* 0 */;
                                this.Scaler.HPan = 0x0000 /* 0 */;
                                this.Scaler.VPan = 0x0000 /* 0 */;
                                this.Scaler.HOffset = 0x0000 /* 0 */;
                                this.Scaler.VOffset = 0x0000 /* 0 */;
                                this.Scaler.HZoom = 0x0000 /* 0 */;
                                this.Scaler.VZoom = 0x0000 /* 0 */;
                            }
                        }

                        this.Scaler.ApplyCommand(EScalerCommand.UpdateScaling, bw);
                        break;
                    }
                // Clears all eight scaling registers and sends UpdateScaling without a refresh.
                case "ScalerF2_Right":
                    {
                        this.Scaler.HShrink = 0x0000 /* 0 */;
                        this.Scaler.VShrink = 0x0000 /* 0 */;
                        this.Scaler.HPan = 0x0000 /* 0 */;
                        this.Scaler.VPan = 0x0000 /* 0 */;
                        this.Scaler.HOffset = 0x0000 /* 0 */;
                        this.Scaler.VOffset = 0x0000 /* 0 */;
                        this.Scaler.HZoom = 0x0000 /* 0 */;
                        this.Scaler.VZoom = 0x0000 /* 0 */;
                        this.Scaler.ApplyCommand(EScalerCommand.UpdateScaling, bw);
                        break;
                    }
                // Pan and offset are cleared, then the ladder steps forward based on HZoom, then
                // HShrink. The vertical registers follow in lockstep but are never tested. The
                // ladder runs: zoom 0xCF5C (125%), 0xAE14 (149%), 0x947A (175%), 0x8000 (200%),
                // then shrink 0xC28F (reads 75), 0x828F (reads 50), then all zero. Any state not
                // listed, all-zero included, restarts at 0xCF5C.
                case "ScalerF3_Left":
                    {
                        this.Scaler.HPan = 0x0000 /* 0 */;
                        this.Scaler.VPan = 0x0000 /* 0 */;
                        this.Scaler.HOffset = 0x0000 /* 0 */;
                        this.Scaler.VOffset = 0x0000 /* 0 */;

                        if (this.Scaler.HZoom == 0xCF5C /* 53084 */)
                        {
                            this.Scaler.HZoom = 0xAE14 /* 44564 */;
                            this.Scaler.VZoom = 0xAE14 /* 44564 */;
                            this.Scaler.HShrink = 0x0000 /* 0 */;
                            this.Scaler.VShrink = 0x0000 /* 0 */;
                        }
                        else
                        {
                            if (this.Scaler.HZoom == 0xAE14 /* 44564 */)
                            {
                                this.Scaler.HZoom = 0x947A /* 38010 */;
                                this.Scaler.VZoom = 0x947A /* 38010 */;
                                this.Scaler.HShrink = 0x0000 /* 0 */;
                                this.Scaler.VShrink = 0x0000 /* 0 */;
                            }
                            else if (this.Scaler.HZoom == 0x947A /* 38010 */)
                            {
                                this.Scaler.HZoom = 0x8000 /* 32768 */;
                                this.Scaler.VZoom = 0x8000 /* 32768 */;
                                this.Scaler.HShrink = 0x0000 /* 0 */;
                                this.Scaler.VShrink = 0x0000 /* 0 */;
                            }
                            else if (this.Scaler.HZoom == 0x8000 /* 32768 */)
                            {
                                this.Scaler.HShrink = 0xC28F /* 49807 */;
                                this.Scaler.VShrink = 0xC28F /* 49807 */;
                                this.Scaler.HZoom = 0x0000 /* 0 */;
                                this.Scaler.VZoom = 0x0000 /* 0 */;
                            }
                            else if (this.Scaler.HShrink == 0xC28F /* 49807 */)
                            {
                                this.Scaler.HShrink = 0x828F /* 33423 */;
                                this.Scaler.VShrink = 0x828F /* 33423 */;
                                this.Scaler.HZoom = 0x0000 /* 0 */;
                                this.Scaler.VZoom = 0x0000 /* 0 */;
                            }
                            else if (this.Scaler.HShrink == 0x828F /* 33423 */)
                            {
                                this.Scaler.HShrink = 0x0000 /* 0 */;
                                this.Scaler.VShrink = 0x0000 /* 0 */;
                                this.Scaler.HZoom = 0x0000 /* 0 */;
                                this.Scaler.VZoom = 0x0000 /* 0 */;
                            }
                            else
                            {
                                this.Scaler.HZoom = 0xCF5C /* 53084 */;
                                this.Scaler.VZoom = 0xCF5C /* 53084 */;
                                this.Scaler.HShrink = 0x0000 /* 0 */;
                                this.Scaler.VShrink = 0x0000 /* 0 */;
                            }
                        }

                        this.Scaler.ApplyCommand(EScalerCommand.UpdateScaling, bw);
                        break;
                    }
                // Clears zoom and shrink but keeps the current pan and offset values.
                case "ScalerF3_Right":
                    {
                        this.Scaler.HShrink = 0x0000 /* 0 */;
                        this.Scaler.VShrink = 0x0000 /* 0 */;
                        this.Scaler.HZoom = 0x0000 /* 0 */;
                        this.Scaler.VZoom = 0x0000 /* 0 */;
                        this.Scaler.ApplyCommand(EScalerCommand.UpdateScaling, bw);
                        break;
                    }
                // Sends the preset already stored by the ZoomPreset property, then refreshes with
                // no wait in between.
                case "ZoomPreset":
                    {
                        this.Scaler.ApplyCommand(EScalerCommand.SetZoomPreset, bw);
                        this.Scaler.Refresh(bw);
                        break;
                    }
                // Does the same as ScalerF2_Right but adds a Refresh so the UI reads back the
                // device state.
                case "ResetScaling":
                    {
                        this.Scaler.HShrink = 0x0000 /* 0 */;
                        this.Scaler.VShrink = 0x0000 /* 0 */;
                        this.Scaler.HPan = 0x0000 /* 0 */;
                        this.Scaler.VPan = 0x0000 /* 0 */;
                        this.Scaler.HOffset = 0x0000 /* 0 */;
                        this.Scaler.VOffset = 0x0000 /* 0 */;
                        this.Scaler.HZoom = 0x0000 /* 0 */;
                        this.Scaler.VZoom = 0x0000 /* 0 */;
                        this.Scaler.ApplyCommand(EScalerCommand.UpdateScaling, bw);
                        this.Scaler.Refresh(bw);
                        break;
                    }
                // Clears all scaling registers, turns auto mode on and sets the zoom preset to 100
                // (step 0). It sends UpdateScaling and SetAuto, waits, sends SetPresetMode0 and
                // SetZoomPreset, waits again, then refreshes.
                case "Reset":
                    {
                        this.Scaler.HShrink = 0x0000 /* 0 */;
                        this.Scaler.VShrink = 0x0000 /* 0 */;
                        this.Scaler.HPan = 0x0000 /* 0 */;
                        this.Scaler.VPan = 0x0000 /* 0 */;
                        this.Scaler.HOffset = 0x0000 /* 0 */;
                        this.Scaler.VOffset = 0x0000 /* 0 */;
                        this.Scaler.HZoom = 0x0000 /* 0 */;
                        this.Scaler.VZoom = 0x0000 /* 0 */;

                        this.Scaler.IsModeAuto = true;
                        this.Scaler.ZoomPreset = 100;
                        this.Scaler.ApplyCommand(EScalerCommand.UpdateScaling, bw);
                        this.Scaler.ApplyCommand(EScalerCommand.SetAuto, bw);
                        System.Threading.Thread.Sleep(SleepTime);
                        this.Scaler.ApplyCommand(EScalerCommand.SetPresetMode0, bw);
                        this.Scaler.ApplyCommand(EScalerCommand.SetZoomPreset, bw);
                        System.Threading.Thread.Sleep(SleepTime);
                        this.Scaler.Refresh(bw);
                        break;
                    }
                // Unknown names do nothing here, though the first-call Refresh above has still
                // run.
                default:
                    break;
            }
        }

        /// <summary>
        /// Reuses the "Reset" case, so it also performs the first-use Refresh when not yet
        /// initialized.
        /// </summary>
        protected override void ResetData(BackgroundWorker bw)
        {
            ApplyCommand("Reset", bw);
        }

        /// <summary>
        /// Copies the mode list only when AvailableModes is empty or a rebuild was flagged. An
        /// empty SupportedModes leaves it empty, so the copy is retried on the next call. Every
        /// bound property is then re-raised; a new bindable property must be added here for it to
        /// refresh.
        /// </summary>
        public override void RefreshProperties()
        {
            if (AvailableModes.Count() == 0 || RebuildModeList)
            {
                AvailableModes.Clear();

                foreach (var mode in this.Scaler.SupportedModes)
                    AvailableModes.Add(mode);

                RebuildModeList = false;
            }

            NotifyPropertyChanged("Supported");
            NotifyPropertyChanged("Version");
            NotifyPropertyChanged("FadeOut");
            NotifyPropertyChanged("HShrink");
            NotifyPropertyChanged("HShrinkPercent");
            NotifyPropertyChanged("HOffset");
            NotifyPropertyChanged("HOffsetPercent");
            NotifyPropertyChanged("HZoom");
            NotifyPropertyChanged("HZoomPercent");
            NotifyPropertyChanged("HPan");
            NotifyPropertyChanged("HPanPercent");
            NotifyPropertyChanged("VShrink");
            NotifyPropertyChanged("VShrinkPercent");
            NotifyPropertyChanged("VOffset");
            NotifyPropertyChanged("VOffsetPercent");
            NotifyPropertyChanged("VZoom");
            NotifyPropertyChanged("VZoomPercent");
            NotifyPropertyChanged("VPan");
            NotifyPropertyChanged("VPanPercent");
            NotifyPropertyChanged("ProgMode");
            NotifyPropertyChanged("ModeIndex");
            NotifyPropertyChanged("Auto");
            NotifyPropertyChanged("ZoomPreset");
            NotifyPropertyChanged("HDisp");
            NotifyPropertyChanged("VDisp");
            NotifyPropertyChanged("HSyncStart");
            NotifyPropertyChanged("VSyncStart");
            NotifyPropertyChanged("HSyncEnd");
            NotifyPropertyChanged("VSyncEnd");
            NotifyPropertyChanged("HTotal");
            NotifyPropertyChanged("VTotal");
            NotifyPropertyChanged("HPol");
            NotifyPropertyChanged("VPol");
            NotifyPropertyChanged("PClk");
            NotifyPropertyChanged("Interlaced");
            NotifyPropertyChanged("F1BrushColor");
            NotifyPropertyChanged("F2BrushColor");
            NotifyPropertyChanged("F3BrushColor");
        }
    }
}
