/*
 * Moves EDID data between the EDID viewer, the mode table, .DAT files and the current product's
 * RAM and EEPROM. The view model comes from DataContext, and the product is its CurrentProduct.
 * Most handlers disable the affected child control and run the work on a BackgroundWorker. The
 * worker stores any exception in e.Result instead of letting it escape. RunWorkerCompleted then
 * logs the error through Mvm.Logger or shows the result, and re-enables the control. The four
 * radio-button handlers switch whether the product is forced to use the EEPROM EDID.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.UI
{
  /// <summary>
  /// Interaction logic for EdidManagementControl.xaml
  /// </summary>
  public partial class EdidManagementControl : UserControl
  {
    /// <summary>
    /// Read from DataContext on every access, so it follows DataContext changes without being
    /// cached.
    /// </summary>
    private ValvalinViewModel Mvm
    {
      get
      {
        // Null when DataContext is not a ValvalinViewModel.
        return DataContext as ValvalinViewModel;
      }
    }

    /// <summary>
    /// Re-read on every access, so a handler that checks Product and then uses it reads
    /// CurrentProduct again each time.
    /// </summary>
    private LandeNex Product
    {
      // Throws if Mvm is null, so callers rely on DataContext already being a ValvalinViewModel.
      get { return Mvm.CurrentProduct; }
    }

    public EdidManagementControl( )
    {
      InitializeComponent( );
    }

    /// <summary>
    /// Enables the EDID editor expander only for Ruby or Titan family products. With no view model
    /// or no product, IsEnabled is left as it was.
    /// </summary>
    private void Update( )
    {
      if ( Mvm == null )
        return;

      if ( Product == null )
        return;

      expEdidEditor.IsEnabled = Product.IsRubyFamily || Product.IsTitanFamily;
    }

    #region event handling

    /// <summary>
    /// The only caller of Update in this class, so the expander state is recomputed only when the
    /// DataContext changes.
    /// </summary>
    private void UserControl_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
    {
      Update( );
    }

    /// <summary>
    /// Replaces the descriptor at e.BlockIndex of the EDID shown in the viewer with a detailed
    /// timing block built from the requested timings. Nothing happens when the viewer holds no
    /// Edid.
    /// </summary>
    private void ModeTableControl_SpecificTimingsRequest( object sender, ModeTableControl.SpecificTimingsRequestEventArgs e )
    {
      if ( !( ucEdidViewer.DataContext is Edid ) )
        return;

      Edid edid = ( Edid ) ucEdidViewer.DataContext;
      DetailedTimingBlock timingBlock = new DetailedTimingBlock( );
      timingBlock.Timings = e.Timings;

      edid.BaseBlock.SetDescriptorBlock( e.BlockIndex, timingBlock );
      // Assigning the same object again would not raise DataContextChanged, so clearing it first
      // makes the viewer rebind and show the new descriptor.
      ucEdidViewer.DataContext = null;
      ucEdidViewer.DataContext = edid;
    }

    private void LoadBackupEdid_Click( object sender, RoutedEventArgs e )
    {
      // Runs synchronously and shows the backup EDID held by the static ValvalinEdidManager
      // property.
      ucEdidViewer.DataContext = ValvalinEdidManager.ManufacturerEdidBackup;
    }

    /// <summary>
    /// Reads the whole chosen file as text on the UI thread, then parses it into an Edid on a
    /// background thread.
    /// </summary>
    private void LoadFromDAT_Click( object sender, RoutedEventArgs arg )
    {
      string edidStr = "";

      OpenFileDialog fileDialog = new OpenFileDialog( );
      fileDialog.Filter = "Dat Files (*.DAT)|*.dat|All files (*.*)|*.*";
      fileDialog.CheckFileExists = true;

      // Read *.DAT file
      if (fileDialog.ShowDialog( ) == true)
      {
        string fileName = fileDialog.FileName;
        using ( var stream = new StreamReader( fileName ) )
        {
          edidStr = stream.ReadToEnd( );
        }
      }

      // edidStr stays empty when the dialog is cancelled or the file is empty, so the method
      // returns before the viewer is disabled.
      if ( edidStr.Count( ) <= 0 )
        return;

      // Parse edid data
      BackgroundWorker worker = new BackgroundWorker( );
      ucEdidViewer.IsEnabled = false;

      // A failure is returned as e.Result instead of being thrown. Reading e.Result after DoWork
      // has thrown raises an exception, so this lets one check of the result's type cover both
      // outcomes.
      worker.DoWork += ( s, e ) =>
      {
        try
        {
          Edid edid = new Edid( ( string ) e.Argument );
          edid.Parse( );
          e.Result = edid;
        }
        catch( Exception exception )
        {
          e.Result = exception;
        }
      };

      // Runs on the thread that started the worker, here the UI thread, so the viewer can be
      // updated directly.
      worker.RunWorkerCompleted += ( s, e ) =>
      {
        if ( e.Result is Exception )
        {
          Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, ( e.Result as Exception ).Message );
        }
        else
        {
          ucEdidViewer.DataContext = e.Result;
        }
        ucEdidViewer.IsEnabled = true;
      };

      // Start parsing
      worker.RunWorkerAsync( edidStr );
    }

    /// <summary>
    /// Regenerates the viewer's Edid on a background thread, then asks where to save its raw data
    /// string.
    /// </summary>
    private void SaveToDAT_Click( object sender, RoutedEventArgs arg )
    {
      // Generate edid from ucEdidViewer
      BackgroundWorker worker = new BackgroundWorker( );
      ucEdidViewer.IsEnabled = false;

      worker.DoWork += ( s, e ) =>
      {
        try
        {
          // This is the same object the viewer is bound to, so Generate changes it in place off
          // the UI thread.
          Edid edid = ( Edid ) e.Argument;
          edid.Generate( );
          e.Result = edid;
        }
        catch( Exception exception )
        {
          e.Result = exception;
        }
      };

      worker.RunWorkerCompleted += ( s, e ) =>
      {
        // The viewer is re-enabled before the result is inspected, so it is usable again on every
        // outcome.
        ucEdidViewer.IsEnabled = true;
        if ( e.Result is Exception )
        {
          Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, ( e.Result as Exception ).Message );
          return;
        }

        if ( e.Result is Edid )
        {
          Edid newEdid = ( Edid ) e.Result;
          
          // When RawDataString is null, no file dialog appears, but the viewer still gets the
          // regenerated object.
          if ( newEdid.RawDataString != null )
          {
            // Prompt save location
            SaveFileDialog fileDialog = new SaveFileDialog( );
            fileDialog.Filter = "Dat Files (*.DAT)|*.dat";
            fileDialog.OverwritePrompt = true;

            // Write to file
            if ( fileDialog.ShowDialog( ) == true)
            {
              string fileName = fileDialog.FileName;
              // StreamWriter replaces any existing file, and the dialog has already asked before
              // overwriting it.
              using ( var stream = new StreamWriter( fileName ) )
              {
                stream.Write( newEdid.RawDataString );
                MessageBox.Show( Application.Current.MainWindow, "File successfully created", "Contoso-Video" );

              }
            }
          }
          // still update the viewer to update checksums
          ucEdidViewer.DataContext = newEdid;
        }
      };

      // Only a non-null DataContext starts the worker. A non-Edid value fails the cast in DoWork
      // and is logged as an error.
      if ( ucEdidViewer.DataContext != null )
        worker.RunWorkerAsync( ucEdidViewer.DataContext );
    }

    private void LoadRamEdid_Click( object sender, RoutedEventArgs arg )
    {
      MenuItem item = sender as MenuItem;
      // The menu item's Tag names an EdidRam member, matched ignoring case. An unknown name throws
      // here on the UI thread, before any worker exists.
      EdidRam edidType = ( EdidRam ) Enum.Parse( typeof( EdidRam ), ( string ) item.Tag, true );

      BackgroundWorker worker = new BackgroundWorker( );
      ucEdidViewer.IsEnabled = false;

      worker.DoWork += ( s, e ) =>
      {
        try
        {
          LandeNex localProduct = ( LandeNex ) e.Argument;
          // The read and the DataContext assignment are passed together to ucEdidViewer.Dispatch.
          // The catch sees only exceptions that escape that call, and e.Result stays null on
          // success.
          ucEdidViewer.Dispatch( ( ) => ucEdidViewer.DataContext = localProduct.EdidManager.ReadRamEdid( edidType ) );
        }
        catch( Exception exception )
        {
          e.Result = exception;
        }
      };

      worker.RunWorkerCompleted += ( s, e ) =>
      {
        if ( e.Result is Exception )
        {
          Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, ( e.Result as Exception ).Message );
        }
        ucEdidViewer.IsEnabled = true;
      };

      // The product is captured when the menu item is clicked, so a later change of CurrentProduct
      // does not affect this read.
      worker.RunWorkerAsync( Product );
    }

    private void SaveRamEdid_Click( object sender, RoutedEventArgs arg )
    {
      MenuItem item = sender as MenuItem;
      EdidRam edidType = ( EdidRam ) Enum.Parse( typeof( EdidRam ), ( string ) item.Tag, true );

      BackgroundWorker worker = new BackgroundWorker( );
      ucEdidViewer.IsEnabled = false;

      worker.DoWork += ( s, e ) =>
      {
        // The whole sequence goes through Dispatch because it reads the viewer's DataContext, a
        // dependency property that belongs to the UI thread.
        ucEdidViewer.Dispatch( ( ) =>
        {
          try
          {
            LandeNex localProduct = ( LandeNex ) e.Argument;
            Edid edid = ( Edid ) ucEdidViewer.DataContext;
            // As in SaveToDAT, Generate runs before the write, so WriteRamEdid receives freshly
            // generated data.
            edid.Generate( );
            localProduct.EdidManager.WriteRamEdid( edidType, edid );
          }
          catch ( Exception exception )
          {
            e.Result = exception;
          }
        } );
      };

      worker.RunWorkerCompleted += ( s, e ) =>
      {
        ucEdidViewer.IsEnabled = true;
        if ( e.Result is Exception )
        {
          Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, ( e.Result as Exception ).Message );
        }
        else
        {
          // Shown only when no exception was recorded.
          MessageBox.Show( Application.Current.MainWindow, "Contoso product will use this edid next time the video source is reset. (changes will be lost when unpluging the device)", "Contoso-Video" );
        }
      };

      worker.RunWorkerAsync( Product );
    }

    /// <summary>
    /// Writes the viewer's EDID to the product EEPROM and reports progress on pbEdidLoadProgress.
    /// </summary>
    private void SaveEepromEdid_Click( object sender, RoutedEventArgs arg )
    {
      // check product eeprom before messing with the object
      if( Product == null )
      {
        Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, "No product selected" );
        return;
      }

      // The product and EEPROM checks run on the UI thread, before any control is disabled.
      if ( !Product.Eeprom.IsSupported )
      {
        Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, "No valid eeprom detected." );
        return;
      }

      MenuItem item = sender as MenuItem;

      BackgroundWorker worker = new BackgroundWorker( );
      // Without this, ReportProgress throws InvalidOperationException.
      worker.WorkerReportsProgress = true;
      ucEdidViewer.IsEnabled = false;
      pbEdidLoadProgress.Value = 0;

      // initiate worker
      worker.DoWork += ( s, e ) =>
      {
        try
        {
          // check args
          LandeNex localProduct = ( LandeNex ) ( e.Argument as object[] )[ 0 ];
          // The argument is a two-element array of product and EDID. The EDID element is null when
          // the viewer holds no Edid, and the cast still succeeds.
          Edid edid = ( Edid ) ( e.Argument as object[] )[ 1 ];

          // write edid
          localProduct.EdidManager.WriteEepromEdid( edid, progress => worker.ReportProgress( progress ) );
        }
        catch( Exception exception )
        {
          e.Result = exception;
        }
      };

      // update progess bar
      worker.ProgressChanged += ( s, e ) =>
      {
        pbEdidLoadProgress.Value = e.ProgressPercentage;
      };

      // complete
      worker.RunWorkerCompleted += ( s, e ) =>
      {
        // The bar is reset whatever the outcome, so it always ends at 0 when the worker is done.
        pbEdidLoadProgress.Value = 0;
        ucEdidViewer.IsEnabled = true;

        if ( e.Result is Exception )
        {
          Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, ( e.Result as Exception ).Message );
          return;
        }

        // succes!
        Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Ok, "Eeprom successfully written" );
        
        // done!
      };

      // start process
      worker.RunWorkerAsync( new object[ ] { Product, ucEdidViewer.DataContext as Edid } );
    }

    /// <summary>
    /// Reads the EDID from the product EEPROM with progress reporting and shows it in the viewer.
    /// </summary>
    private void LoadEepromEdid_Click( object sender, RoutedEventArgs arg )
    {
      // check product eeprom before messing with the object
      if ( Product == null )
      {
        Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, "No product selected" );
        return;
      }

      if ( !Product.Eeprom.IsSupported )
      {
        Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, "No valid eeprom detected." );
        return;
      }

      MenuItem item = sender as MenuItem;

      BackgroundWorker worker = new BackgroundWorker( );
      worker.WorkerReportsProgress = true;
      ucEdidViewer.IsEnabled = false;
      pbEdidLoadProgress.Value = 0;

      // initiate worker
      worker.DoWork += ( s, e ) =>
      {
        try
        {
          // check args
          LandeNex localProduct = ( LandeNex ) e.Argument;

          // The value from the progress callback is passed straight to ReportProgress, so it is
          // used as a percentage.
          Edid edid = localProduct.EdidManager.ReadEepromEdid( progress => worker.ReportProgress( progress ) );
          e.Result = edid;
        }
        catch( Exception exception )
        {
          e.Result = exception;
        }
      };

      // update progess bar
      worker.ProgressChanged += ( s, e ) =>
      {
        pbEdidLoadProgress.Value = e.ProgressPercentage;
      };

      // complete
      worker.RunWorkerCompleted += ( s, e ) =>
      {
        pbEdidLoadProgress.Value = 0;
        ucEdidViewer.IsEnabled = true;
        
        // failed!
        if ( e.Result is Exception )
        {
          Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, ( e.Result as Exception).Message );
        }
        else if ( e.Result is Edid )
        {
          // Clearing first forces a rebind even if ReadEepromEdid returned the object already
          // shown.
          ucEdidViewer.DataContext = null;
          ucEdidViewer.DataContext = e.Result as Edid;
          Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Ok, "Eeprom edid successfully retrieved" );
        }
        // done!
      };

      // start process
      worker.RunWorkerAsync( Product );
    }

    /// <summary>
    /// The worker only hands the refresh to ucEdidViewer.Dispatch, and any exception from
    /// RefreshUiFromBin is carried back through e.Result.
    /// </summary>
    private void RefreshUiFromBin_Click( object sender, RoutedEventArgs arg )
    {
      BackgroundWorker worker = new BackgroundWorker( );
      ucEdidViewer.IsEnabled = false;

      worker.DoWork += ( s, e ) =>
      {
        ucEdidViewer.Dispatch(
          ( ) =>
        {
          try
          {
            ucEdidViewer.RefreshUiFromBin( );
          }
          catch( Exception exception )
          {
            e.Result = exception;
          }
        }
        );
      };

      worker.RunWorkerCompleted += ( s, e ) =>
      {
        if ( e.Result is Exception )
        {
          Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, ( e.Result as Exception ).Message );
        }
        ucEdidViewer.IsEnabled = true;
      };

      worker.RunWorkerAsync( );
    }

    /// <summary>
    /// Mirrors RefreshUiFromBin_Click in the other direction and handles errors the same way.
    /// </summary>
    private void RefreshBinFromUi_Click( object sender, RoutedEventArgs arg )
    {
      BackgroundWorker worker = new BackgroundWorker( );
      ucEdidViewer.IsEnabled = false;

      worker.DoWork += ( s, e ) =>
      {
        ucEdidViewer.Dispatch(
          ( ) =>
        {
          try
          {
            ucEdidViewer.RefreshBinFromUi( );
          }
          catch( Exception exception )
          {
            e.Result = exception;
          }
        }
        );
      };

      worker.RunWorkerCompleted += ( s, e ) =>
      {
        if ( e.Result is Exception )
        {
          Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, ( e.Result as Exception ).Message );
        }
        ucEdidViewer.IsEnabled = true;
      };

      worker.RunWorkerAsync( );
    }

    /// <summary>
    /// Refreshes the product's mode table from the EEPROM. It disables ucModeTable and uses
    /// pbLoadModesProgress instead of the viewer and its bar.
    /// </summary>
    private void LoadTableFromEeprom_Click( object sender, RoutedEventArgs arg )
    {
      // check product eeprom before messing with the object
      if ( Product == null )
      {
        Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, "No product selected" );
        return;
      }

      if ( !Product.Eeprom.IsSupported )
      {
        Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, "No valid eeprom detected." );
        return;
      }

      BackgroundWorker worker = new BackgroundWorker( );
      worker.WorkerReportsProgress = true;
      ucModeTable.IsEnabled = false;
      pbLoadModesProgress.Value = 0;

      // initiate worker
      worker.DoWork += ( s, e ) =>
      {
        LandeNex localProduct = ( LandeNex ) e.Argument;

        try
        {
          localProduct.UpdateModeTable(
            ( percent ) =>
            {
              worker.ReportProgress( percent );
            }
            );

          // Returning the product lets the completion handler tell success apart from a stored
          // exception and bind its ModeTable.
          e.Result = localProduct;
        }
        catch ( Exception exception )
        {
          e.Result = exception;
        }
      };

      // update progess bar
      worker.ProgressChanged += ( s, e ) =>
      {
        pbLoadModesProgress.Value = e.ProgressPercentage;
      };

      // complete
      worker.RunWorkerCompleted += ( s, e ) =>
      {
        pbLoadModesProgress.Value = 0;
        ucModeTable.IsEnabled = true;

        // failed!
        if ( e.Result is Exception )
        {
          Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, ( e.Result as Exception ).Message );
        }
        else if ( e.Result is LandeNex )
        {
          LandeNex product = ( LandeNex ) e.Result;
          ucModeTable.DataContext = product.ModeTable;
          Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Ok, "Eeprom mode table successfully retrieved" );
        }

        ucModeTable.IsEnabled = true;

        // done!
      };

      // start process
      worker.RunWorkerAsync( Product );
    }
    #endregion

    /// <summary>
    /// Only this radio button forces the EEPROM EDID. The local and remote choices below all turn
    /// forcing off.
    /// </summary>
    private void UseEepromActiveEdid_Checked( object sender, RoutedEventArgs e )
    {
      WriteActiveEdid( true );
    }

    private void UseLocalEdid_Checked( object sender, RoutedEventArgs e )
    {
      WriteActiveEdid( false );
    }

    private void UseRemoteEdid1_Checked( object sender, RoutedEventArgs e )
    {
      WriteActiveEdid( false );
    }

    private void UseAnyRemoteEdid_Checked( object sender, RoutedEventArgs e )
    {
      WriteActiveEdid( false );
    }

    /// <summary>
    /// Writes the EDID selection register: forced, the product uses the EEPROM EDID.
    /// </summary>
    private void WriteActiveEdid( bool forceEepromEdid )
    {
      // Runs synchronously on the UI thread, with the same product and EEPROM checks as the EEPROM
      // handlers.
      if ( Product == null )
      {
        Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, "No product selected" );
        return;
      }

      if ( !Product.Eeprom.IsSupported )
      {
        Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, "No valid eeprom detected." );
        return;
      }

      try
      {
        // Forcing goes through EdidManager, while unforcing goes through Eeprom.EdidConfig.
        if ( forceEepromEdid )
          Product.EdidManager.SelectForceEdid( );
        else
          Product.Eeprom.EdidConfig.UnselectForceEdid( );
      }
      catch ( Exception exception )
      {
        Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Error, exception.Message );
        return;
      }

      // Reached only when the call above did not throw.
      Mvm.Logger.Log = new LogEntry( "EDID", LogEntryStatus.Ok, forceEepromEdid ? "Eeprom edid forced" : "Eeprom edid no longer forced" );
    }
  }
}
