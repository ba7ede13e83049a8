using System.Collections.Generic;
using System.ComponentModel;
using ObvaVo.Scripts;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.VLCP
{
	/// <summary>
	/// The pro-audio AUX board: input impedance and power level, output power level and loop
	/// through, read with Y1..Y4 and written with Y1..Y4,value (CMD.ProAudio).
	/// </summary>
	public class VlcpProAudioModule : AuxModule
	{
		/// <summary>
		/// The values are numbered explicitly, and replies are read back into these enums.
		/// </summary>
		public enum EInputPowerLevel : int
		{
			IPL_4 = 0,
			IPL_minus_10 = 1,
		}

		public enum EOutputPowerLevel : int
		{
			OPL_4 = 0,
			OPL_minus_10 = 1,
		}

		public enum ELoopThrough : int
		{
			Disable = 0,
			Enable = 1,
		}

		public EInputImpedance InputImpedance;
		public EInputPowerLevel InputPowerLevel;
		public EOutputPowerLevel OutputPowerLevel;
		public ELoopThrough LoopThrough;

		public VlcpProAudioModule(ValvalinViewModel mvm, Vlcp vlcp, CoreModule device)
			: base(mvm, vlcp, device, EAuxModuleType.ProAudio)
		{
		}

		public void Refresh(BackgroundWorker bw)
		{
			// A single call fetches all four values. Each one is then parsed in its own
			// ParseResult call under its display name.
			Dictionary<string, ScriptArray> result = Vlcp.CallVlcpFunctionsWithArray(new[] {
				CMD.ProAudio.GetInputPowerLevel, CMD.ProAudio.GetInputImpedance, CMD.ProAudio.GetOutputPowerLevel, CMD.ProAudio.GetLoopThrough }, Device.Remote, bw);

			// Element 0 of each reply array holds the value. For example, 1 reads as IPL_minus_10.
			Vlcp.ParseResult(bw, "Input Power Level", () => { InputPowerLevel = result[CMD.ProAudio.GetInputPowerLevel].GetArrayElement<EInputPowerLevel>(0); });
			Vlcp.ParseResult(bw, "Input Impedance", () => { InputImpedance = result[CMD.ProAudio.GetInputImpedance].GetArrayElement<EInputImpedance>(0); });
			Vlcp.ParseResult(bw, "Output Power Level", () => { OutputPowerLevel = result[CMD.ProAudio.GetOutputPowerLevel].GetArrayElement<EOutputPowerLevel>(0); });
			Vlcp.ParseResult(bw, "Loop Through", () => { LoopThrough = result[CMD.ProAudio.GetLoopThrough].GetArrayElement<ELoopThrough>(0); });
		}

		/// <summary>
		/// Each setter sends its command at once. The matching field keeps its old value until
		/// Refresh runs.
		/// </summary>
		public void SetInputImpedance(EInputImpedance val, BackgroundWorker bw)
		{
			Vlcp.SafeCallVlcpFunction("Set Input Impedance", CMD.ProAudio.SetInputImpedance(val), Device.Remote, bw);
		}

		public void SetInputPowerLevel(EInputPowerLevel val, BackgroundWorker bw)
		{
			Vlcp.SafeCallVlcpFunction("Set Input Power Level", CMD.ProAudio.SetInputPowerLevel(val), Device.Remote, bw);
		}

		public void SetOutputPowerLevel(EOutputPowerLevel val, BackgroundWorker bw)
		{
			Vlcp.SafeCallVlcpFunction("Set Output Power Level", CMD.ProAudio.SetOutputPowerLevel(val), Device.Remote, bw);
		}

		public void SetLoopThrough(ELoopThrough val, BackgroundWorker bw)
		{
			Vlcp.SafeCallVlcpFunction("Set Loop Through", CMD.ProAudio.SetLoopThrough(val), Device.Remote, bw);
		}
	}
}
