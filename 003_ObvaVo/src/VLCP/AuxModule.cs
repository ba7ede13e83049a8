using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.VLCP
{
	/// <summary>
	/// The AUX board of a core module (CoreModule.DetectAuxModule).
	/// </summary>
	public class AuxModule : VlcpBase
	{
		public enum EAuxModuleType
		{
			Aux,
			ProAudio,
		}

		public CoreModule Device;
		public EAuxModuleType Type;

		public AuxModule(ValvalinViewModel mvm, Vlcp vlcp, CoreModule device, EAuxModuleType type)
			: base(mvm, vlcp)
		{
			this.Device = device;
			this.Type = type;
		}
	}
}
