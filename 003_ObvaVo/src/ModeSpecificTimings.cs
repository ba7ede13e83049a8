/*
 * Holds one video timing mode: pixel clock, horizontal and vertical active, porch, sync and total
 * counts, frequencies, borders, interlace and stereo settings, sync type, phase and PLL bytes.
 * Blanking widths are computed on each read from the totals, and Standard is computed from Sync. A
 * static constructor builds the sync-type choice list once and indexes it by Sync;
 * SyncEnumToSyncItem reads that index.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Windows.Controls;
using ObvaVo.Switch;
using ObvaVo.Switch.ViewModel;
using System.CodeDom.Compiler;
using ObvaVo.UI;

namespace ObvaVo
{
    public class ModeSpecificTimings
    {
        public const int TimingSize = 25;

        public const int FreqClockSpeed = 100000000;
        public const int VFreqDivisor = 128;

        public string PublicName
        {
            get { return String.Format("{0}x{1}@{2:F2}Hz Pixel Clock: {3:F3} MHz", Hactive, Vactive, Vfreq, PClk); }
        }

        public double PClk { get; set; }
        public int Htotal { get; set; }
        public int Hactive { get; set; }
        public int Hback { get; set; }
        public int Hsync { get; set; }
        public int Hfront { get; set; }
        public double Hfreq { get; set; }
        public int Hblanking
        {
            // Horizontal blanking is total minus active, e.g. 2200 - 1920 = 280; it goes negative
            // if Htotal is set below Hactive.
            get { return Htotal - Hactive; }
        }
        public int Vtotal { get; set; }
        public int Vactive { get; set; }
        public int Vback { get; set; }
        public int Vsync { get; set; }
        public int Vfront { get; set; }
        public double Vfreq { get; set; }
        public int Vblanking
        {
            // Same rule vertically, e.g. 1125 - 1080 = 45.
            get { return Vtotal - Vactive; }
        }
        public int Hsize { get; set; }
        public int Vsize { get; set; }
        public int Hborder { get; set; }
        public int Vborder { get; set; }
        public bool IsInterlace { get; set; }
        public StereoMode StereoMode { get; set; }
        /// <summary>
        /// Not stored: each read derives it from Sync. h+/v- gives reduced-blanking CVT, h-/v+
        /// gives CVT, and every other sync type gives DMT. The setter keeps nothing, so the
        /// standard changes only when Sync changes.
        /// </summary>
        public Standard Standard
        {
            get
            {
                switch (Sync)
                {
                    case Sync.DigitalSeparate_HPos_VNeg:
                        return Standard.CVT_Reduced_Blanking;
                    case Sync.DigitalSeparate_HNeg_VPos:
                        return Standard.CVT;
                    default:
                        return Standard.DMT;
                }
            }
            set { }
        }
        public Sync Sync { get; set; }

        public PLL PLL { get; set; }
        public byte Phase { get; set; }

        /// <summary>
        /// Choice list for sync type, in display order; filled once by the static constructor.
        /// </summary>
        public static List<SyncItem> SyncItems { get; set; }

        /// <summary>
        /// Lookup from Sync to the same SyncItem objects held in SyncItems.
        /// </summary>
        public static Dictionary<Sync, SyncItem> SyncDictionary { get; set; }


        static ModeSpecificTimings()
        {
            SyncItems = new List<SyncItem>
            {
                new SyncItem {Sync = Sync.AnalogComposite_Serrate_Off_Sync_Green, Text = "Analog Composite (Serrate: Off, Sync: Green)"},
                new SyncItem {Sync = Sync.AnalogComposite_Serrate_Off_Sync_RGB, Text = "Analog Composite (Serrate: Off, Sync: RGB)"},
                new SyncItem {Sync = Sync.AnalogComposite_Serrate_On_Sync_Green, Text = "Analog Composite (Serrate: On, Sync: Green)"},
                new SyncItem {Sync = Sync.AnalogComposite_Serrate_On_Sync_RGB, Text = "Analog Composite (Serrate: On, Sync: RGB)"},
                new SyncItem {Sync = Sync.BipolarAnalog_Serrate_Off_Sync_Green, Text = "Bipolar Analog (Serrate: Off, Sync: Green)"},
                new SyncItem {Sync = Sync.BipolarAnalog_Serrate_Off_Sync_RGB, Text = "Bipolar Analog (Serrate: Off, Sync: RGB)"},
                new SyncItem {Sync = Sync.BipolarAnalog_Serrate_On_Sync_Green, Text = "Bipolar Analog (Serrate: On, Sync: Green)"},
                new SyncItem {Sync = Sync.BipolarAnalog_Serrate_On_Sync_RGB, Text = "Bipolar Analog (Serrate: On, Sync: RGB)"},
                new SyncItem {Sync = Sync.DigitalComposite_Serrate_Off_Neg_hsync, Text = "Digital Composite (Serrate Off, h-sync: -)"},
                new SyncItem {Sync = Sync.DigitalComposite_Serrate_Off_Pos_hsync, Text = "Digital Composite (Serrate Off, h-sync: +)"},
                new SyncItem {Sync = Sync.DigitalComposite_Serrate_On_Neg_hsync, Text = "Digital Composite (Serrate On, h-sync: -)"},
                new SyncItem {Sync = Sync.DigitalComposite_Serrate_On_Pos_hsync, Text = "Digital Composite (Serrate On, h-sync: +)"},
                new SyncItem {Sync = Sync.DigitalSeparate_HNeg_VNeg, Text = "Digital Separate (h-sync: -, v-sync: -)"},
                new SyncItem {Sync = Sync.DigitalSeparate_HNeg_VPos, Text = "Digital Separate (h-sync: -, v-sync: +)"},
                new SyncItem {Sync = Sync.DigitalSeparate_HPos_VNeg, Text = "Digital Separate (h-sync: +, v-sync: -)"},
                new SyncItem {Sync = Sync.DigitalSeparate_HPos_VPos, Text = "Digital Separate (h-sync: +, v-sync: +)"}
            };

            SyncDictionary = new Dictionary<Sync, SyncItem>();

            // Built from the list so both collections share instances; if two items had the same
            // Sync, the later one would win.
            foreach (var syncItem in SyncItems)
            {
                SyncDictionary[syncItem.Sync] = syncItem;
            }
        }

        public ModeSpecificTimings()
        {
            // A new timing starts with a non-null PLL whose bytes are all zero.
            PLL = new PLL();
        }
    }
}
