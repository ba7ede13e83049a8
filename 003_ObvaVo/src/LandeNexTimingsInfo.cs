/*
 * Reads video timing sets from a device by running named scripts on the product's Mvm. It then
 * converts the script variables into ModeSpecificTimings objects, which are kept in the public
 * properties. UpdateSiliconImageTimings serves only Titan-family products and fills
 * SiliconImageTimings. UpdateTimings picks a script by family and fills the FPGA and pattern
 * timings for Titan, or the output, input and received-pattern timings for Ruby. Both methods
 * block the calling thread on an AutoResetEvent that the script callback sets when the script
 * completes, waiting at most 15 seconds, and report progress 0, 75 and 100 to an optional
 * BackgroundWorker.
 */
namespace ObvaVo
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using ObvaVo.UI;
    using ObvaVo.Scripts;

    /// <summary>
    /// Classes to store information of the different kind of timings on Valvalin family devices
    /// </summary>
    public class LandeNexTimingsInfo
    {
        #region Protected properties
        /// <summary>
        /// Supplies the family flags that choose scripts and branches, and the Mvm that the scripts
        /// run against.
        /// </summary>
        protected LandeNex Product { get; set; }
        #endregion

        #region Constructor
        public LandeNexTimingsInfo(LandeNex product)
        {
            Product = product;
        }
        #endregion

        #region Public properties
        public ModeSpecificTimings SiliconImageTimings { get; set; }
        public ModeSpecificTimings FPGATimings { get; set; }
        public ModeSpecificTimings OutputPatternTimings { get; set; }
        public ModeSpecificTimings InputTimings { get; set; }
        public ModeSpecificTimings OutputTimings { get; set; }
        public ModeSpecificTimings ReceivedOutputPatternTimings { get; set; }
        #endregion

        #region Update Methods
        /// <summary>
        /// Only a Titan-family product produces a result; for any other product SiliconImageTimings
        /// is left null and progress goes straight from 0 to 100.
        /// </summary>
        public void UpdateSiliconImageTimings(BackgroundWorker worker)
        {
            if (worker != null && worker.WorkerReportsProgress)
                worker.ReportProgress(0);

            // Cleared before the script runs, so a failed, unsuccessful or timed-out read leaves
            // null instead of the previous reading.
            SiliconImageTimings = null;
            if (Product.IsTitanFamily)
            {
                // AutoResetEvent keeps its signal until a wait consumes it, so the handshake works
                // whether the callback fires before or after the WaitOne below.
                AutoResetEvent taskFinished = new AutoResetEvent(false);
                Script.RunScript(Product.Mvm, "VideoSiiInTimings", (s, sni) =>
                {
                    // The callback is invoked once per status change; only ScriptCompleted sets
                    // the event, so an Error or Cancelling that is not followed by completion
                    // leaves the caller waiting for the full timeout.
                    switch (sni.Status)
                    {
                        case EScriptStatus.Error:
                        case EScriptStatus.Cancelling:
                            worker.ReportLog("USB", LogEntryStatus.Error, sni.LogMessage);
                            break;

                        case EScriptStatus.CommandCompleted:
                            worker.ReportLog("USB", LogEntryStatus.Ok, sni.LogMessage);
                            break;

                        case EScriptStatus.ScriptCompleted:
                            if (worker != null && worker.WorkerReportsProgress)
                                worker.ReportProgress(75);

                            // A script error or an unsuccessful run still reaches the Set below
                            // and leaves SiliconImageTimings null.
                            if (sni.Error == null)
                            {
                                Script currentScript = sni.Script;
                                if (currentScript.Success)
                                {
                                    // Each variable comes back boxed as Int64, so it is unboxed
                                    // first and then narrowed; in the default unchecked context a
                                    // value outside the target range wraps instead of throwing.
                                    SiliconImageTimings = new ModeSpecificTimings
                                    {
                                        Htotal = (short)(Int64)currentScript.GetVariable("$Htotal"),
                                        Hactive = (short)(Int64)currentScript.GetVariable("$Hactive"),
                                        Hfront = (short)(Int64)currentScript.GetVariable("$HfrontPorch"),
                                        Hsync = (short)(Int64)currentScript.GetVariable("$HsyncWidth"),
                                        Vtotal = (short)(Int64)currentScript.GetVariable("$Vtotal"),
                                        Vactive = (short)(Int64)currentScript.GetVariable("$Vactive"),
                                        Vback = (byte)(Int64)currentScript.GetVariable("$VsyncBackPorch"),
                                        Vfront = (byte)(Int64)currentScript.GetVariable("$VfrontPorch"),
                                        PClk = (short)(Int64)currentScript.GetVariable("$PixelClock")
                                    };

                                    // The script returns neither the horizontal back porch nor the
                                    // vertical sync width, so both are derived as remainders of
                                    // the totals. For example, 2200 Htotal - 1920 Hactive - 88
                                    // Hfront - 44 Hsync gives Hback 148, and 1125 Vtotal - 1080
                                    // Vactive - 4 Vfront - 36 Vback gives Vsync 5.
                                    SiliconImageTimings.Hback = (short)(SiliconImageTimings.Htotal - SiliconImageTimings.Hactive - SiliconImageTimings.Hfront - SiliconImageTimings.Hsync);
                                    SiliconImageTimings.Vsync = (byte)(SiliconImageTimings.Vtotal - SiliconImageTimings.Vactive - SiliconImageTimings.Vfront - SiliconImageTimings.Vback);
                                    // PClk still holds the raw script count here, so this line
                                    // must run before PClk is overwritten. For example, raw 372
                                    // with Vtotal 1125 and Htotal 2200 gives 2048 × 27,000,000 /
                                    // (372 × 1125 × 2200) ≈ 60.06.
                                    SiliconImageTimings.Vfreq = 2048.0 * (27000000.0 / (SiliconImageTimings.PClk * SiliconImageTimings.Vtotal * SiliconImageTimings.Htotal));
                                    // Rebuilds the clock from the refresh rate and the total frame
                                    // size: 60.06 × 1125 × 2200 / 1000 ≈ 148,645. Hfreq is taken
                                    // from this intermediate value (148,645 / 2200 ≈ 67.57) before
                                    // the final division scales PClk to about 148.65.
                                    SiliconImageTimings.PClk = SiliconImageTimings.Vfreq * SiliconImageTimings.Vtotal * SiliconImageTimings.Htotal / 1000.0;
                                    SiliconImageTimings.Hfreq = SiliconImageTimings.PClk / SiliconImageTimings.Htotal;
                                    SiliconImageTimings.PClk /= 1000.0;
                                    // This status byte goes through FillVideoStatus with the
                                    // normal, non-swapped polarity mapping.
                                    Int32 status = (byte)currentScript.GetVariable("$VideoStatus");
                                    FillVideoStatus(SiliconImageTimings, status, false);
                                }
                            }
                            // Signalled after any ScriptCompleted, successful or not, so the
                            // waiting caller resumes as soon as the script ends.
                            taskFinished.Set();
                            break;
                    }
                });
                // On timeout an error message is reported at 100 percent, and the unconditional
                // 100 below follows it. A callback that arrives later can still assign
                // SiliconImageTimings after this method has returned.
                if (!taskFinished.WaitOne(15000))
                {
                    if (worker != null && worker.WorkerReportsProgress)
                        worker.ReportProgress(100, "Error: Unable to retrieve Video timings");
                }
            }

            if (worker != null && worker.WorkerReportsProgress)
                worker.ReportProgress(100);
        }

        /// <summary>
        /// Unlike UpdateSiliconImageTimings, this method does not clear the properties first, so a
        /// failed or timed-out read keeps the previous objects. A product of neither family runs
        /// the default script, and the completion handler then fills nothing.
        /// </summary>
        public void UpdateTimings(BackgroundWorker worker)
        {
            if (worker != null && worker.WorkerReportsProgress)
                worker.ReportProgress(0);

            // Fallback script name for products that are neither Titan nor Ruby.
            String scriptName = "0002";
            if (Product.IsTitanFamily)
            {
                scriptName = "GetTitanTimings";
            }
            else if (Product.IsRubyFamily)
            {
                scriptName = "GetRubyTimings";
            }
            AutoResetEvent taskFinished = new AutoResetEvent(false);
            Script.RunScript(Product.Mvm, scriptName, (s, sni) =>
            {
                switch (sni.Status)
                {
                    case EScriptStatus.Error:
                    case EScriptStatus.Cancelling:
                        worker.ReportLog("USB", LogEntryStatus.Error, sni.LogMessage);
                        break;

                    case EScriptStatus.CommandCompleted:
                        worker.ReportLog("USB", LogEntryStatus.Ok, sni.LogMessage);
                        break;

                    case EScriptStatus.ScriptCompleted:
                        if (worker != null && worker.WorkerReportsProgress)
                            worker.ReportProgress(75);

                        Script currentScript = sni.Script;
                        // Only the properties for the product's family are replaced; those of the
                        // other family keep whatever they held before.
                        if (currentScript.Success)
                        {
                            if (Product.IsTitanFamily)
                            {
                                // These variables carry raw counts for Hfreq and Vfreq and leave
                                // out the front porches. FillRemainingInfo converts the counts and
                                // derives the porches, so it has to run on each object before the
                                // object is used.
                                FPGATimings = new ModeSpecificTimings
                                {
                                    Htotal = (short)(Int64)currentScript.GetVariable("$FPGA_Htotal"),
                                    Hactive = (short)(Int64)currentScript.GetVariable("$FPGA_Hactive"),
                                    Hback = (short)(Int64)currentScript.GetVariable("$FPGA_HbackPorch"),
                                    Hsync = (short)(Int64)currentScript.GetVariable("$FPGA_HsyncWidth"),
                                    Vtotal = (short)(Int64)currentScript.GetVariable("$FPGA_Vtotal"),
                                    Vactive = (short)(Int64)currentScript.GetVariable("$FPGA_Vactive"),
                                    Vback = (byte)(Int64)currentScript.GetVariable("$FPGA_VbackPorch"),
                                    Vsync = (byte)(Int64)currentScript.GetVariable("$FPGA_VSyncWidth"),
                                    Hfreq = (short)(Int64)currentScript.GetVariable("$FPGA_HFreq"),
                                    Vfreq = (short)(Int64)currentScript.GetVariable("$FPGA_VFreq")
                                };
                                FillRemainingInfo(FPGATimings, (byte)(Int64)currentScript.GetVariable("$FPGA_Misc"));

                                OutputPatternTimings = new ModeSpecificTimings
                                {
                                    Htotal = (short)(Int64)currentScript.GetVariable("$Titan_Pattern_Htotal"),
                                    Hactive = (short)(Int64)currentScript.GetVariable("$Titan_Pattern_Hactive"),
                                    Hback = (short)(Int64)currentScript.GetVariable("$Titan_Pattern_HbackPorch"),
                                    Hsync = (short)(Int64)currentScript.GetVariable("$Titan_Pattern_HsyncWidth"),
                                    Vtotal = (short)(Int64)currentScript.GetVariable("$Titan_Pattern_Vtotal"),
                                    Vactive = (short)(Int64)currentScript.GetVariable("$Titan_Pattern_Vactive"),
                                    Vback = (byte)(Int64)currentScript.GetVariable("$Titan_Pattern_VbackPorch"),
                                    Vsync = (byte)(Int64)currentScript.GetVariable("$Titan_Pattern_VSyncWidth"),
                                    Hfreq = (short)(Int64)currentScript.GetVariable("$Titan_Pattern_HFreq"),
                                    Vfreq = (short)(Int64)currentScript.GetVariable("$Titan_Pattern_VFreq")
                                };
                                FillRemainingInfo(OutputPatternTimings, (byte)(Int64)currentScript.GetVariable("$FPGA_Misc"));
                            }
                            else if (Product.IsRubyFamily)
                            {
                                // Same layout as the Titan sets: raw frequencies and no front
                                // porches, completed by FillRemainingInfo with the matching Misc
                                // status byte.
                                OutputTimings = new ModeSpecificTimings();
                                OutputTimings.Htotal = (short)(Int64)currentScript.GetVariable("$Ruby_Output_Htotal");
                                OutputTimings.Hactive = (short)(Int64)currentScript.GetVariable("$Ruby_Output_Hactive");
                                OutputTimings.Hback = (short)(Int64)currentScript.GetVariable("$Ruby_Output_HbackPorch");
                                OutputTimings.Hsync = (short)(Int64)currentScript.GetVariable("$Ruby_Output_HsyncWidth");
                                OutputTimings.Vtotal = (short)(Int64)currentScript.GetVariable("$Ruby_Output_Vtotal");
                                OutputTimings.Vactive = (short)(Int64)currentScript.GetVariable("$Ruby_Output_Vactive");
                                OutputTimings.Vback = (byte)(Int64)currentScript.GetVariable("$Ruby_Output_VbackPorch");
                                OutputTimings.Vsync = (byte)(Int64)currentScript.GetVariable("$Ruby_Output_VSyncWidth");
                                OutputTimings.Hfreq = (short)(Int64)currentScript.GetVariable("$Ruby_Output_HFreq");
                                OutputTimings.Vfreq = (short)(Int64)currentScript.GetVariable("$Ruby_Output_VFreq");
                                FillRemainingInfo(OutputTimings, (byte)(Int64)currentScript.GetVariable("$Ruby_Output_Misc"));
                                Byte outputMode = (Byte)currentScript.GetVariable("$Ruby_Output_VideoMode");

                                InputTimings = new ModeSpecificTimings
                                {
                                    Htotal = (short)(Int64)currentScript.GetVariable("$Ruby_Input_Htotal"),
                                    Hactive = (short)(Int64)currentScript.GetVariable("$Ruby_Input_Hactive"),
                                    Hback = (short)(Int64)currentScript.GetVariable("$Ruby_Input_HbackPorch"),
                                    Hsync = (short)(Int64)currentScript.GetVariable("$Ruby_Input_HsyncWidth"),
                                    Vtotal = (short)(Int64)currentScript.GetVariable("$Ruby_Input_Vtotal"),
                                    Vactive = (short)(Int64)currentScript.GetVariable("$Ruby_Input_Vactive"),
                                    Vback = (byte)(Int64)currentScript.GetVariable("$Ruby_Input_VbackPorch"),
                                    Vsync = (byte)(Int64)currentScript.GetVariable("$Ruby_Input_VSyncWidth"),
                                    Hfreq = (short)(Int64)currentScript.GetVariable("$Ruby_Input_HFreq"),
                                    Vfreq = (short)(Int64)currentScript.GetVariable("$Ruby_Input_VFreq")
                                };
                                FillRemainingInfo(InputTimings, (byte)(Int64)currentScript.GetVariable("$Ruby_Input_Misc"));
                                ReceivedOutputPatternTimings = new ModeSpecificTimings
                                {
                                    Htotal = (short)(Int64)currentScript.GetVariable("$Ruby_Pattern_Output_Htotal"),
                                    Hactive = (short)(Int64)currentScript.GetVariable("$Ruby_Pattern_Output_Hactive"),
                                    Hback = (short)(Int64)currentScript.GetVariable("$Ruby_Pattern_Output_HbackPorch"),
                                    Hsync = (short)(Int64)currentScript.GetVariable("$Ruby_Pattern_Output_HsyncWidth"),
                                    Vtotal = (short)(Int64)currentScript.GetVariable("$Ruby_Pattern_Output_Vtotal"),
                                    Vactive = (short)(Int64)currentScript.GetVariable("$Ruby_Pattern_Output_Vactive"),
                                    Vback = (byte)(Int64)currentScript.GetVariable("$Ruby_Pattern_Output_VbackPorch"),
                                    Vsync = (byte)(Int64)currentScript.GetVariable("$Ruby_Pattern_Output_VSyncWidth"),
                                    Hfreq = (short)(Int64)currentScript.GetVariable("$Ruby_Pattern_Output_HFreq"),
                                    Vfreq = (short)(Int64)currentScript.GetVariable("$Ruby_Pattern_Output_VFreq")
                                };
                                FillRemainingInfo(ReceivedOutputPatternTimings, (byte)(Int64)currentScript.GetVariable("$Ruby_Pattern_Output_Misc"));
                            }
                        }
                        taskFinished.Set();
                        break;
                }
            });
            // Same 15-second limit and the same progress reporting as in
            // UpdateSiliconImageTimings.
            if (!taskFinished.WaitOne(15000))
            {
                if (worker != null && worker.WorkerReportsProgress)
                    worker.ReportProgress(100, "Error: Unable to retrieve Video timings");
            }

            if (worker != null && worker.WorkerReportsProgress)
                worker.ReportProgress(100);
        }

        /// <summary>
        /// Works in place on the raw values of a freshly read set, so it must run exactly once per
        /// object built from script variables.
        /// </summary>
        private void FillRemainingInfo(ModeSpecificTimings timings, Int32 status)
        {
            // Converts the raw count, e.g. raw 1481 gives 100,000,000 / 1481 / 1000 ≈ 67.52. The
            // 1e8 literal makes this floating-point division, so a raw 0 yields Infinity rather
            // than an exception.
            timings.Hfreq = 1e8 / timings.Hfreq / 1000;
            // Likewise, raw Vfreq 13021 gives 781,250 / 13021 ≈ 60.0.
            timings.Vfreq = (390625.0 * 2) / timings.Vfreq;
            // Front porches are what remains of the totals after active, back porch and sync, the
            // mirror of the derivation in UpdateSiliconImageTimings.
            timings.Hfront = (short)(timings.Htotal - timings.Hactive - timings.Hback - timings.Hsync);
            timings.Vfront = (byte)(timings.Vtotal - timings.Vactive - timings.Vback - timings.Vsync);
            // Uses the converted Hfreq, so it must follow that conversion: 67.52 × 2200 / 1000 ≈
            // 148.5.
            timings.PClk = timings.Hfreq * timings.Htotal / 1000;
            // Status bytes from these scripts use the swapped polarity mapping.
            FillVideoStatus(timings, status, true);
        }

        /// <summary>
        /// Bit 0x04 marks interlace, and bits 0x01 and 0x02 select sync polarity and standard. The
        /// standard follows one table in both modes: both bits give DMT, only 0x01 gives CVT
        /// reduced blanking, only 0x02 gives CVT, and neither gives DMT. With reversePolarity
        /// false, 0x01 means horizontal positive and 0x02 vertical positive; with true, the two
        /// bits swap roles. For example, status 0x05 is interlaced CVT reduced blanking with
        /// HPos/VNeg normally and HNeg/VPos reversed.
        /// </summary>
        private void FillVideoStatus(ModeSpecificTimings timings, Int32 status, Boolean reversePolarity)
        {
            if (!reversePolarity)
            {
                timings.IsInterlace = (status & 0x04) == 0x04;
                if (((status & 0x01) == 0x01) && ((status & 0x2) == 0x2))
                {
                    timings.Sync = Sync.DigitalSeparate_HPos_VPos;
                    timings.Standard = Standard.DMT;
                }
                else if (((status & 0x01) == 0x01) && ((status & 0x2) == 0x0))
                {
                    timings.Sync = Sync.DigitalSeparate_HPos_VNeg;
                    timings.Standard = Standard.CVT_Reduced_Blanking;
                }
                else if (((status & 0x01) == 0x0) && ((status & 0x2) == 0x2))
                {
                    timings.Sync = Sync.DigitalSeparate_HNeg_VPos;
                    timings.Standard = Standard.CVT;
                }
                else
                {
                    timings.Sync = Sync.DigitalSeparate_HNeg_VNeg;
                    timings.Standard = Standard.DMT;
                }
            }
            else
            {
                timings.IsInterlace = (status & 0x04) == 0x04;
                if (((status & 0x01) == 0x01) && ((status & 0x2) == 0x2))
                {
                    timings.Sync = Sync.DigitalSeparate_HPos_VPos;
                    timings.Standard = Standard.DMT;
                }
                else if (((status & 0x01) == 0x01) && ((status & 0x2) == 0x0))
                {
                    timings.Sync = Sync.DigitalSeparate_HNeg_VPos;
                    timings.Standard = Standard.CVT_Reduced_Blanking;
                }
                else if (((status & 0x01) == 0x0) && ((status & 0x2) == 0x2))
                {
                    timings.Sync = Sync.DigitalSeparate_HPos_VNeg;
                    timings.Standard = Standard.CVT;
                }
                else
                {
                    timings.Sync = Sync.DigitalSeparate_HNeg_VNeg;
                    timings.Standard = Standard.DMT;
                }
            }
        }
        #endregion
    }
}
