/*
 * Read-only view model exposing an IoCardInfo's id, its detection flag and a display text for its
 * version.
 */
using System;

namespace ObvaVo.Switch.ViewModel
{
    public class IoCardInfoViewModel : BasicViewModel
    {
        private IoCardInfo Info
        {
            get;
            set;
        }

        public int Id
        {
            get
            {
                return Info.Id;
            }
        }

        public bool IsDetected
        {
            get
            {
                return Info.IsDetected;
            }
        }

        public String VersionStr
        {
            get
            {
                // A null version reads as no card detected, and major version 0 as a card without
                // firmware; otherwise the version's own text is shown.
                if (Info.Version == null)
                    return "No I/O Card detected";

                if (Info.Version.Major == 0)
                    return "Simplex I/O Card (no firmware)";

                return Info.Version.ToString();
            }
        }

        public IoCardInfoViewModel(IoCardInfo info)
        {
            Info = info;
        }
    }
}
