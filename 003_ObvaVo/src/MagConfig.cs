/*
 * Holds a register map read from XML as a tree of Chip, CommandsCategory, Section and SubSection
 * nodes, and binds it to one hardware component. Sync runs top-down from Chip. At each level the
 * hex BaseAddress string is parsed, added to the address handed down by the parent, and the sum is
 * passed to the children. A category's table number or a section's table offset can replace that
 * address with one taken from the product. Along the way RegisterInfo addresses are rewritten to
 * absolute hex and one RegisterEditorViewModel is built per register, which RefreshSection later
 * walks.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

using ObvaVo.SydaLix.ViewModel;
using System;

namespace ObvaVo
{
  /// <summary>
  /// Register group nested in a Section. Its addresses are offsets from the section's resolved base
  /// plus its own baseAddress attribute.
  /// </summary>
  [System.Serializable]
  public class SubSection : BasicViewModel
  {
    /// <summary>
    /// Lists start empty so that ToString and Sync can enumerate them even when the XML has no such
    /// elements.
    /// </summary>
    public SubSection()
    {
      MultiRegisters = new List<MultiRegister>();
      Registers = new List<RegisterInfo>();
    }

    [XmlAttribute("baseAddress")]
    public string BaseAddress { get; set; }
    public List<MultiRegister> MultiRegisters { get; set; }
    [XmlArray("Registers")]
    [XmlArrayItem("Register")]
    public List<RegisterInfo> Registers { get; set; }
    /// <summary>
    /// Built by Sync and never serialized. It is null until the first Sync.
    /// </summary>
    [XmlIgnore]
    public AsyncObservableCollection<UI.RegisterEditorViewModel> RegistersVM { get; set; }

    public override string ToString()
    {
      return String.Format("Sub - MultiReg: {0} Reg: {1}", MultiRegisters.Count(), Registers.Count());
    }

    /// <summary>
    /// Rebuilds RegistersVM from Registers and pushes the combined base down to each MultiRegister.
    /// baseAddress is the absolute address already resolved by the parent Section. The baseAddress
    /// attribute is read as hex and added to it.
    /// </summary>
    public void Sync(ValvalinViewModel mvm, HardwareComponent component, int baseAddress)
    {
      // A missing attribute is treated as offset 0 and written back, so the hex parses below never
      // see null.
      if (BaseAddress == null)
      {
        BaseAddress = "0";
      }

      // sync register view models
      if (RegistersVM == null)
      {
        RegistersVM = new AsyncObservableCollection<UI.RegisterEditorViewModel>();
      }
      else
      {
        // Clearing keeps the same collection instance, so anything bound to it sees the reset
        // rather than losing its reference.
        RegistersVM.Clear();
      }
      // Example: a register written as "10", with parent base 0x100 and BaseAddress "20", becomes
      // 0x10 + 0x100 + 0x20, stored as "130". ToString("X") gives upper-case hex with no padding.
      foreach (RegisterInfo info in Registers)
      {
        // update absolute register address in RegisterInfo table
        info.Address = (Int32.Parse(info.Address, System.Globalization.NumberStyles.HexNumber) + (baseAddress + Int32.Parse(BaseAddress, System.Globalization.NumberStyles.HexNumber))).ToString("X");
        // Horizontal is the default. A Layout value must exactly match an EBitsLayoutType name, or
        // Enum.Parse throws and the rest of Sync does not run.
        UI.RegisterEditorViewModel.EBitsLayoutType layoutType = UI.RegisterEditorViewModel.EBitsLayoutType.Horizontal;
        if (info.Layout != null)
        {
          layoutType = (UI.RegisterEditorViewModel.EBitsLayoutType)Enum.Parse(typeof(UI.RegisterEditorViewModel.EBitsLayoutType), info.Layout);
        }
        RegistersVM.Add(new UI.RegisterEditorViewModel(mvm, layoutType, false, true, new RegisterData(component, info)));
      }
      foreach (MultiRegister multiReg in MultiRegisters)
      {
        // MultiRegisters receive this subsection's absolute base, not the parent's, so their
        // addresses are offsets from this subsection.
        multiReg.Sync(mvm, component, baseAddress + Int32.Parse(BaseAddress, System.Globalization.NumberStyles.HexNumber));
      }

    }
  }

  /// <summary>
  /// Named, expandable register group that can also hold SubSections. It carries the refresh
  /// command for its registers.
  /// </summary>
  [System.Serializable]
  public class Section : BasicViewModel
  {
    public Section()
    {
      MultiRegisters = new List<MultiRegister>();
      Registers = new List<RegisterInfo>();
      SubSections = new List<SubSection>();
    }

    /// <summary>
    /// Set by Sync and used by RefreshSection for logging. XmlIgnore keeps it out of the file.
    /// </summary>
    [XmlIgnore]
    public ValvalinViewModel Mvm { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }
    [XmlAttribute("label")]
    public string Label { get; set; }
    [XmlAttribute("comment")]
    public string Comment { get; set; }

    /// <summary>
    /// Hex offset, added to the category base, of a 2-byte EEPROM entry whose value becomes this
    /// section's base address.
    /// </summary>
    [XmlAttribute("tableOffset")]
    public string TableOffset { get; set; }
    [XmlAttribute("baseAddress")]
    public string BaseAddress { get; set; }
    public List<MultiRegister> MultiRegisters { get; set; }
    [XmlArray("Registers")]
    [XmlArrayItem("Register")]
    public List<RegisterInfo> Registers { get; set; }
    [XmlIgnore]
    public AsyncObservableCollection<UI.RegisterEditorViewModel> RegistersVM { get; set; }

    [XmlArray("SubSections")]
    [XmlArrayItem("SubSection")]
    public List<SubSection> SubSections { get; set; }

    [XmlIgnore]
    private Boolean _IsExpanded { get; set; }
    /// <summary>
    /// Raises IsExpanded on every set, even when the value does not change.
    /// </summary>
    public bool IsExpanded
    {
      get
      {
        return _IsExpanded;
      }
      set
      {
        _IsExpanded = value;
        NotifyPropertyChanged("IsExpanded");
      }
    }

    public override String ToString()
    {
      return String.Format("Name: {0} MultiReg: {1} Reg: {2} Sub: {3}", Name, MultiRegisters.Count(), Registers.Count(), SubSections.Count());
    }

    private RelayCommand _RefreshSection;
    /// <summary>
    /// Lazily creates one command that rereads all of this section's registers on a
    /// BackgroundWorker. It visits the section's own registers, then each MultiRegister, then each
    /// SubSection's registers and MultiRegisters. Section and SubSection RegistersVM are only built
    /// by Sync, and Mvm is only set there, so the command depends on Sync having run.
    /// </summary>
    public System.Windows.Input.ICommand RefreshSection
    {
      get
      {
        if (_RefreshSection == null)
        {
          _RefreshSection = new RelayCommand(
            param =>
            {
              Mvm.Logger.Log = new LogEntry("Hardware Components", LogEntryStatus.Ok, "Refreshing section...");
              System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
              worker.WorkerReportsProgress = true;

              // DoWork runs off the calling thread. Each view model is passed as progress state,
              // so its change notification happens in ProgressChanged rather than here.
              worker.DoWork += (s, arg) =>
              {
                foreach (UI.RegisterEditorViewModel regVm in RegistersVM)
                {
                  regVm.RefreshSync(worker);
                  // The percentage is always 0; the report only carries the view model.
                  worker.ReportProgress(0, regVm);
                }
                foreach (MultiRegister multiReg in MultiRegisters)
                {
                  foreach (UI.RegisterEditorViewModel regVm in multiReg.RegistersVM)
                  {
                    regVm.RefreshSync(worker);
                    worker.ReportProgress(0, regVm);
                  }
                }
                foreach (SubSection subSection in SubSections)
                {
                  foreach (UI.RegisterEditorViewModel regVm in subSection.RegistersVM)
                  {
                    regVm.RefreshSync(worker);
                    worker.ReportProgress(0, regVm);
                  }
                  foreach (MultiRegister multiReg in subSection.MultiRegisters)
                  {
                    foreach (UI.RegisterEditorViewModel regVm in multiReg.RegistersVM)
                    {
                      regVm.RefreshSync(worker);
                      worker.ReportProgress(0, regVm);
                    }
                  }
                }
              };
              // ProgressChanged is raised through the worker's captured synchronization context,
              // so NotifyValueChanged runs on the starting thread when one exists. Reports with
              // any other state go to the logger's default progress handler.
              worker.ProgressChanged += (s, arg) =>
              {
                if (arg.UserState is UI.RegisterEditorViewModel)
                {
                  (arg.UserState as UI.RegisterEditorViewModel).NotifyValueChanged();
                }
                else
                {
                  Mvm.Logger.DefaultProgressLog(s, arg);
                }
              };
              worker.RunWorkerCompleted += (s, ar) =>
              {
                // An exception from any RefreshSync ends DoWork and arrives here as ar.Error.
                // Registers after the failing one are not refreshed.
                if (ar.Error != null)
                {
                  Mvm.Logger.Log = new LogEntry("Hardware Components", LogEntryStatus.Error, "Refresh failed: {0}", ar.Error.Message);
                  return;
                }
                Mvm.Logger.Log = new LogEntry("Hardware Components", LogEntryStatus.Ok, "Section successfully refreshed.");
              };
              worker.RunWorkerAsync();
            },
            param => true);
        }
        return _RefreshSection;
      }
    }

    /// <summary>
    /// Resolves the section's absolute base and rebuilds RegistersVM. It then syncs MultiRegisters
    /// and SubSections with the resolved base plus this section's own BaseAddress.
    /// </summary>
    public void Sync(ValvalinViewModel mvm, LandeNex product, HardwareComponent component, int baseAddress)
    {
      // Stored first because RefreshSection logs through it.
      Mvm = mvm;
      if (BaseAddress == null)
      {
        BaseAddress = "0";
      }
      // With a table offset, the base handed in is used only to locate a 2-byte value read from
      // the product's EEPROM on the local side, and the converted value then replaces baseAddress
      // outright. Example: category base 0x400 and TableOffset "10" read at 0x410. If those bytes
      // convert to 0x1200, registers and children are offset from 0x1200 plus BaseAddress.
      if ((TableOffset != null) && (TableOffset.Count() > 0))
      {
        int tableOffset = Int32.Parse(TableOffset, System.Globalization.NumberStyles.HexNumber);
        // The read address is narrowed to Int16.
        byte[] tableAbsoluteAddressBytes = Eeprom.EepromCommand.GetRegisterValues(product, (Int16)(baseAddress + tableOffset), 2, EDestination.Local);
        baseAddress = ConversionHelper.ByteArrayToUInt16(tableAbsoluteAddressBytes, false);
      }

      // sync register view models
      if (RegistersVM == null)
      {
        RegistersVM = new AsyncObservableCollection<UI.RegisterEditorViewModel>();
      }
      else
      {
        RegistersVM.Clear();
      }
      foreach (RegisterInfo info in Registers)
      {
        // With no resolved base and no own offset the XML addresses stay as written; otherwise
        // they are made absolute, and as in SubSection that rewrite is cumulative across calls.
        if (baseAddress + Int32.Parse(BaseAddress, System.Globalization.NumberStyles.HexNumber) > 0)
        {
          // update absolute register address in RegisterInfo table
          info.Address = (Int32.Parse(info.Address, System.Globalization.NumberStyles.HexNumber) + (baseAddress + Int32.Parse(BaseAddress, System.Globalization.NumberStyles.HexNumber))).ToString("X");
        }
        UI.RegisterEditorViewModel.EBitsLayoutType layoutType = UI.RegisterEditorViewModel.EBitsLayoutType.Horizontal;
        if (info.Layout != null)
        {
          layoutType = (UI.RegisterEditorViewModel.EBitsLayoutType)Enum.Parse(typeof(UI.RegisterEditorViewModel.EBitsLayoutType), info.Layout);
        }
        RegistersVM.Add(new UI.RegisterEditorViewModel(mvm, layoutType, false, true, new RegisterData(component, info)));
      }
      // Children receive the combined base even when it is 0. SubSection adds offsets
      // unconditionally, so the > 0 check above applies only to this section's own registers.
      foreach (MultiRegister multiReg in MultiRegisters)
      {
        multiReg.Sync(mvm, component, baseAddress + Int32.Parse(BaseAddress, System.Globalization.NumberStyles.HexNumber));
      }
      foreach (SubSection subSection in SubSections)
      {
        subSection.Sync(mvm, component, baseAddress + Int32.Parse(BaseAddress, System.Globalization.NumberStyles.HexNumber));
      }
    }
  }

  /// <summary>
  /// Top-level group of sections sharing one base address, which may come from one of the product's
  /// six EEPROM tables.
  /// </summary>
  [System.Serializable]
  public class CommandsCategory : BasicViewModel
  {
    public CommandsCategory()
    {
      Sections = new List<Section>();
    }

    [XmlAttribute("name")]
    public string Name { get; set; }
    [XmlAttribute("label")]
    public string Label { get; set; }
    [XmlAttribute("comment")]
    public string Comment { get; set; }
    [XmlAttribute("table")]
    public string Table { get; set; }
    [XmlAttribute("baseAddress")]
    public string BaseAddress { get; set; }
    [XmlArray("Sections")]
    [XmlArrayItem("Section")]
    public List<Section> Sections { get; set; }

    public override string ToString()
    {
      return String.Format("Name: {0} Sections: {1}", Name, Sections.Count());
    }

    /// <summary>
    /// Resolves the category base, then syncs each section with it. The order matters because the
    /// table lookup may overwrite BaseAddress before the sections read it.
    /// </summary>
    public void Sync(ValvalinViewModel mvm, LandeNex product, HardwareComponent component)
    {
      if (BaseAddress == null)
      {
        BaseAddress = "0";
      }
      if ((Table != null) && (Table.Count() > 0))
      {
        // Table is parsed as hex, so "1" to "6" select a table. "A" parses to 10 and, like any
        // value outside 1 to 6, falls to the default case.
        int table = Int32.Parse(Table, System.Globalization.NumberStyles.HexNumber);

        int tableBaseAddress = 0;
        switch (table)
        {
          case 1:
            tableBaseAddress = product.Eeprom.Table1BaseAddress;
            break;
          case 2:
            tableBaseAddress = product.Eeprom.Table2BaseAddress;
            break;
          case 3:
            tableBaseAddress = product.Eeprom.Table3BaseAddress;
            break;
          case 4:
            tableBaseAddress = product.Eeprom.Table4BaseAddress;
            break;
          case 5:
            tableBaseAddress = product.Eeprom.Table5BaseAddress;
            break;
          case 6:
            tableBaseAddress = product.Eeprom.Table6BaseAddress;
            break;
          default:
            tableBaseAddress = 0;
            break;
        }
        // A table base of 0 keeps the XML BaseAddress. Otherwise the property is overwritten as
        // 4-digit hex. For example, Table "3" with Table3BaseAddress 0x400 stores "0400", and
        // every section receives 1024.
        if (tableBaseAddress > 0)
        {
          BaseAddress = tableBaseAddress.ToString("X4");
        }
      }


      foreach (Section regGroup in Sections)
      {
        regGroup.Sync(mvm, product, component, Int32.Parse(BaseAddress, System.Globalization.NumberStyles.HexNumber));
      }
    }
  }

  /// <summary>
  /// Root element of the register map. Its Sync is the entry point that walks every category in
  /// order.
  /// </summary>
  [XmlRoot("Chip")]
  public class Chip : BasicViewModel
  {
    public Chip()
    {
      CommandsCategories = new List<CommandsCategory>();
    }

    [XmlAttribute("name")]
    public string Name { get; set; }
    [XmlAttribute("label")]
    public string Label { get; set; }
    [XmlAttribute("comment")]
    public string Comment { get; set; }

    [XmlAttribute("registerAddressSize")]
    public Byte RegisterAddressSize { get; set; }

    [XmlArray("CommandsCategories")]
    [XmlArrayItem("CommandsCategory")]
    public List<CommandsCategory> CommandsCategories { get; set; }

    public override string ToString()
    {
      return String.Format("Chip: '{0}' Cats: '{1}'", Name, CommandsCategories.Count());
    }

    public void Sync(ValvalinViewModel mvm, LandeNex product, HardwareComponent component)
    {
      foreach (CommandsCategory commandsCategory in CommandsCategories)
      {
        commandsCategory.Sync(mvm, product, component);
      }
    }
  }
}
