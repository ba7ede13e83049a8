/*
 * Presents one EDID mode of a device for display: its type, whether it is active, a readable
 * description, and a parsed EDID built on demand from the mode's raw data.
 */
using System.Collections.Generic;

namespace ObvaVo.VLCP
{
    public class VlcpEdidItemViewModel : BasicViewModel
    {
        public VlcpViewModel Vvm { get { return EdidVM.Vvm; } }

        public VlcpEdidModeModuleViewModel EdidVM { get; set; }

        private VlcpEdidMode EdidMode { get; set; }

        public EEdidType EdidModeType
        {
            get { return EdidMode.Mode; }
        }
        public bool IsActive
        {
            get { return EdidMode.IsActive; }
        }
        public string IsActivePic
        {
            get { return "/ObvaVo;component/Resources/Images/Pass.png"; }
        }
        
        public string Description
        {
            // Only the four types in EdidModesDescriptions have text. Any other EEdidType makes
            // the dictionary indexer throw KeyNotFoundException.
            get { return EdidModesDescriptions[EdidModeType]; }
        }

		private Edid _Edid { get; set; }
        public Edid Edid
        {
            get
            {
                // Built on first read and then cached. It is parsed only when the new object
                // reports IsValid, so an invalid EDID is returned unparsed. While EdidMode.Edid is
                // null, the property returns null and tries again on the next read.
                if (_Edid == null && EdidMode.Edid != null)
                {
                    _Edid = new Edid(EdidMode.Edid);

                    if (_Edid.IsValid)
                    {
                        _Edid.Parse();
                    }
                }
                return _Edid;
            }
        }

        private Dictionary<EEdidType, string> EdidModesDescriptions = new Dictionary<EEdidType, string>
                                                               {
                                                                   {EEdidType.ValvalinEdid, "Valvalin EDID"},
                                                                   {EEdidType.LocalEdid, "Local port EDID"},
                                                                   {EEdidType.StoredEdid, "Stored EDID"},
                                                                   {EEdidType.RemoteEdid, "Monitor EDID"}
                                                               };

        public VlcpEdidItemViewModel(VlcpEdidModeModuleViewModel edidVM, VlcpEdidMode edidMode)
        {
            EdidVM = edidVM;
            EdidMode = edidMode;
        }
    }
}
