/*
 * Shows the pro-audio settings of a VLCP device module. Each setting property reads its value from
 * the audio module. A setter writes a changed value to that module and then runs Apply with the
 * setting's name. ApplyCommand maps that name to the matching Set call on a background worker.
 * Refresh reloads the module, and RefreshProperties raises change notices for the properties that
 * fit the core's product family.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.VLCP
{
  public class VlcpProAudioViewModel : VlcpModuleViewModel
  {
    #region Input / Output UI Settings

    public override string ModuleName
    {
      get { return "Pro-Audio"; }
    }

    public override bool Supported { get { return true; } }

    #region Input Impedance

    /// <summary>
    /// Static, so every instance shares the same value-to-label list shown in the UI.
    /// </summary>
    static Dictionary<EInputImpedance, string> InputImpedancesDict = new Dictionary<EInputImpedance, string>
    {
      {EInputImpedance.II_HiZ, "Hi-Z"},
      {EInputImpedance.II_600, "600 ohms"},
    };

    public Dictionary<EInputImpedance, string> InputImpedances { get { return InputImpedancesDict; } }

    public EInputImpedance InputImpedance
    {
      get { return Audio.InputImpedance; }
      set
      {
        // Only a change is written to the device, so setting the same value again sends no
        // command.
        if (value != Audio.InputImpedance)
        {
          Audio.InputImpedance = value;
          // The string passed here must match a case in ApplyCommand exactly, or the change is
          // stored locally but never sent.
          Apply.Execute("InputImpedance");
        }
      }
    }

    #endregion Input Impedance

    #region Input Power Level

    static Dictionary<VlcpProAudioModule.EInputPowerLevel, string> InputPowerLevelsDict = new Dictionary<VlcpProAudioModule.EInputPowerLevel, string>
    {
      {VlcpProAudioModule.EInputPowerLevel.IPL_4, "4 dBu"},
      {VlcpProAudioModule.EInputPowerLevel.IPL_minus_10, "-10 dBu"},
    };

    public Dictionary<VlcpProAudioModule.EInputPowerLevel, string> InputPowerLevels { get { return InputPowerLevelsDict; } }

    public VlcpProAudioModule.EInputPowerLevel InputPowerLevel
    {
      get { return Audio.InputPowerLevel; }
      set
      {
        if (value != Audio.InputPowerLevel)
        {
          Audio.InputPowerLevel = value;
          Apply.Execute("InputPowerLevel");
        }
      }
    }

    #endregion Input Power Level

    #region Output Power Level

    static Dictionary<VlcpProAudioModule.EOutputPowerLevel, string> OutputPowerLevelsDict = new Dictionary<VlcpProAudioModule.EOutputPowerLevel, string>
    {
      {VlcpProAudioModule.EOutputPowerLevel.OPL_4, "4 dBu"},
      {VlcpProAudioModule.EOutputPowerLevel.OPL_minus_10, "-10 dBu"},
    };

    public Dictionary<VlcpProAudioModule.EOutputPowerLevel, string> OutputPowerLevels { get { return OutputPowerLevelsDict; } }

    public VlcpProAudioModule.EOutputPowerLevel OutputPowerLevel
    {
      get { return Audio.OutputPowerLevel; }
      set
      {
        if (value != Audio.OutputPowerLevel)
        {
          Audio.OutputPowerLevel = value;
          Apply.Execute("OutputPowerLevel");
        }
      }
    }

    #endregion Output Power Level

    #region Loop Through

    public bool LoopThrough
    {
      // The bool in the UI maps to ELoopThrough: true is Enable and false is Disable.
      get { return Audio.LoopThrough == VlcpProAudioModule.ELoopThrough.Enable; }
      set
      {
        VlcpProAudioModule.ELoopThrough loop = value ? VlcpProAudioModule.ELoopThrough.Enable : VlcpProAudioModule.ELoopThrough.Disable;
        // The comparison is made on the mapped enum value, so only a real change triggers Apply.
        if (loop != Audio.LoopThrough)
        {
          Audio.LoopThrough = loop;
          Apply.Execute("LoopThrough");
        }
      }
    }

    #endregion Loop Through
    #endregion Input / Output UI Settings

    private VlcpProAudioModule Audio;

    private CoreModule Core;

    public VlcpProAudioViewModel(VlcpViewModel vvm, VlcpDeviceViewModel deviceVM, CoreModule core, VlcpProAudioModule audio)
      : base(vvm, deviceVM, core)
    {
      Audio = audio;
      Core = core;
    }

    protected override void RefreshData(BackgroundWorker bw)
    {
      Audio.Refresh(bw);
    }

    protected override void ApplyCommand(string commandName, BackgroundWorker bw)
    {
      // A name with no matching case sends nothing.
      switch (commandName)
      {
        case "InputImpedance":
          Audio.SetInputImpedance(Audio.InputImpedance, bw);
          break;
        case "InputPowerLevel":
          Audio.SetInputPowerLevel(Audio.InputPowerLevel, bw);
          break;
        case "LoopThrough":
          Audio.SetLoopThrough(Audio.LoopThrough, bw);
          break;
        case "OutputPowerLevel":
          Audio.SetOutputPowerLevel(Audio.OutputPowerLevel, bw);
          break;
      }
    }

    protected override void ResetData(BackgroundWorker bw)
    {
    }

    public override void RefreshProperties()
    {
      // LoopThrough is notified for every family. If the core is neither Ruby nor Titan family, it
      // is the only property notified.
      NotifyPropertyChanged("LoopThrough");

      // Ruby-family cores notify the output level and gain properties. Titan-family cores notify
      // the input impedance, level and gain properties.
      if (Core.IsRubyFamily)
      {
        NotifyPropertyChanged("OutputPowerLevel");
        NotifyPropertyChanged("OutputGain");
        NotifyPropertyChanged("OutputGainStr");
      }
      else if (Core.IsTitanFamily)
      {
        NotifyPropertyChanged("InputImpedance");
        NotifyPropertyChanged("InputPowerLevel");
        NotifyPropertyChanged("InputGain");
        NotifyPropertyChanged("InputGainStr");
      }
    }
  }
}
