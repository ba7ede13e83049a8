namespace ObvaVo.UI.ViewModel
{
   using System.Linq;
   using System.Windows.Input;
   using ObvaVo.SydaLix.ViewModel;
   
   /// <summary>
   /// Represents viewmodel for a producttool serial number to be managed
   /// by farmer-uis
   /// </summary>
   public class SerialNumberViewModel: BasicViewModel
   {
      #region helper properties

      /// <summary>
      /// Gets the view model that contains this serialview model
      /// </summary>
      public ValvalinViewModel Mvm { get; set; }
      #endregion

      /// <summary>
      /// Gets the id counter to use for following serial number
      /// </summary>
      static BoardNumberManager nextNumber;

      #region methods

      /// <summary>
      /// Constructor
      /// </summary>
      public SerialNumberViewModel(ValvalinViewModel mvm, LandeNex product, SerialNumber data, bool readOnly)
      {
         Mvm = mvm;
         this.Product = product;
         this.ReadOnlyMode = readOnly;
         this.Data = data;
         this.Backup = new SerialNumber(data);       // creates a clone of data
      }

      /// <summary>
      /// Gets the next serial number to be attached onto a product
      /// </summary>
      /// <param name="fabric">The fabric</param>
      /// <returns>The next serial number</returns>
      public static SerialNumber GetNextSerial(EFabric fabric)
      {
         // Loaded on first use, so a board number file that cannot be read fails only this call.
         if (nextNumber == null)
            nextNumber = new BoardNumberManager();
         // The counter is incremented before it is read, so every call uses up a number even when
         // the result is discarded.
         nextNumber.Increment(fabric);
         var intNext = nextNumber.FindBoardNumber(fabric);
         // if the serial number second byte is zero
         // we need to increment to avoid having
         // one of the two reserved value...
         if ((intNext & 0xFF) == 0) ++intNext;
         return new SerialNumber(intNext, fabric, System.DateTime.Today);
      }

      /// <summary>
      /// Gets the reference to the data model
      /// </summary>
      LandeNex Product { get; set; }
      /// <summary>
      /// Gets the reference to the serial number data model
      /// </summary>
      SerialNumber Data { get; set; }

      /// <summary>
      /// Gets the backup member to detect changed when a property is getting
      /// updated
      /// </summary>
      SerialNumber Backup { get; set; }

      /// <summary>
      /// Sets the data model
      /// </summary>
      /// <param name="newSerial">The new seria number</param>
      public void Set(SerialNumber newSerial)
      {
         this.Data = newSerial;

         NotifyPropertiesChanged<SerialNumber>(Data, Backup);
      }

      #endregion

      #region properties

      internal bool _ReadOnlyMode { get; set; }
      /// <summary>
      /// Gets whether or not the attacheboardnumberviewmodel is in read only mode
      /// </summary>
      public bool ReadOnlyMode 
      { 
         get 
         {
            return _ReadOnlyMode;
         }
         set
         {
            _ReadOnlyMode = value;
            NotifyPropertyChanged("ReadOnlyMode");
         }
      }

      /// <summary>
      /// Gets or sets the date part of the serial number. SerialNumber Datetime is in utc format,
      /// whereas this datetime returns a local time.
      /// </summary>
      public System.DateTime Date
      {
         get
         {
            return Data.Date;
         }
         set
         {
            // The value types here are boxed separately, so ReferenceEquals is always false and
            // the equality check that follows does the real filtering.
            if (object.ReferenceEquals(value, this.Data.Date)) return;
            if (Data.Date == value) return;

            // The backup snapshot is taken before the change, so the notification can compare old
            // and new values.
            this.Backup = new SerialNumber(this.Data);
            this.Data.Date = value;
            // The serial text is regenerated before encryption, so Binary reflects the new date.
            this.Data.GenerateSerialNumber();
            this.Data.Encrypt();

            NotifyPropertiesChanged<SerialNumber>(Data, Backup);
         }
      }

      internal static EFabric[] _Fabrics { get; set; }
      /// <summary>
      /// Gets all the available fabric for mandrill
      /// </summary>
      public EFabric[] Fabrics
      {
         get
         {
            if (_Fabrics == null)
            _Fabrics = new EFabric[3]
            {
               EFabric.LinearHK,
               EFabric.Other,
               EFabric.Accutronics
            };

            return _Fabrics;
         }
      }
      /// <summary>
      /// Gets and sets the Fabric
      /// </summary>
      public EFabric Fabric
      {
         get
         {
            return Data.Fabric;
         }
         set
         {
            if (object.ReferenceEquals(value, this.Data.Fabric)) return;
            if (Data.Fabric == value) return;

            this.Backup = new SerialNumber(this.Data);
            this.Data.Fabric = value;
            this.Data.GenerateSerialNumber();
            this.Data.Encrypt();

            NotifyPropertiesChanged<SerialNumber>(Data, Backup);
         }
      }

      /// <summary>
      /// Gets and sets the ID number shared between all modules of the same build
      /// </summary>
      public string Id
      {
         get
         {
            return Data.Id.ToString();
         }
         set
         {
            if (value == null) return;
            if (value.Count() == 0) return;
            if (object.ReferenceEquals(value, this.Data.Id)) return;
            if (Data.Id.ToString() == value) return;

            this.Backup = new SerialNumber(this.Data);

            int id = 0;
            // A value that is not numeric is logged and discarded, but Backup has already been
            // replaced at that point.
            if (!int.TryParse(value, out id))
            {
               Mvm.Logger.Log = new LogEntry(EStatusId.USB.ToString(), LogEntryStatus.Error, "Serial Number format is invalid: {0}", (object)value);
               return;
            }

            this.Data.Id = id;
            this.Data.GenerateSerialNumber();
            this.Data.Encrypt();

            NotifyPropertiesChanged<SerialNumber>(Data, Backup);
         }
      }

      /// <summary>
      /// Gets or sets the binary representation of the serial number.
      /// It automatically decrypts the data when the daat has changed!
      /// </summary>
      public byte[] Binary
      {
         get
         {
            return Data.Binary;
         }
         set
         {
            if (object.ReferenceEquals(value, this.Data.Binary)) return;
            if (Data.Binary == value) return;
            // Only a full packet of SER_PACKET_SIZE bytes is accepted; null or other lengths are
            // ignored.
            if (value == null || value.Count() != SerialNumber.SER_PACKET_SIZE) return;

            this.Backup = new SerialNumber(this.Data);
            this.Data.Binary = value;
            this.Data.Decrypt();
            this.Data.ParseSerialNumber();

            NotifyPropertiesChanged<SerialNumber>(Data, Backup);
         }
      }

      /// <summary>
      /// Gets or sets the string representation of the serial number: "Pxx:Pxx:Pxx:Pxx:Pxx:Pxx:Pxx:Pxx"
      /// </summary>
      public string BinaryStr
      {
         get
         {
            return Data.BinaryStr;
         }
         set
         {
            if (object.ReferenceEquals(value, this.Data.BinaryStr)) return;
            if (Data.BinaryStr == value) return;

            this.Backup = new SerialNumber(this.Data);
            this.Data.BinaryStr = value;

            // The expected length is two hex characters per byte plus seven separators, so an
            // 8-byte packet gives 23 characters, and partial input is stored without being parsed.
            if (Data.BinaryStr.Count() == (SerialNumber.SER_PACKET_SIZE * 2 + 7))
            {
               this.Data.Binary = ConversionHelper.StringToByteArray(this.Data.BinaryStr, true);
               this.Data.Decrypt();
               this.Data.ParseSerialNumber();
            }

            NotifyPropertiesChanged<SerialNumber>(Data, Backup);
         }
      }

      /// <summary>
      /// Gets or sets the string representation of the serial number: 001-45210-9
      /// </summary>
      public string SerialNumberString
      {
         get
         {
            return Data.SerialNumberString;
         }
         set
         {
            if (object.ReferenceEquals(value, this.Data.SerialNumberString)) return;
            if (Data.SerialNumberString == value) return;

            this.Backup = new SerialNumber(this.Data);
            NotifyPropertyChanged("Backup");

            this.Data.SerialNumberString = value;

            // Parsing and encryption only run once the text holds exactly SER_PACKET_SIZE*2
            // characters; until then only Backup is notified.
            if (Data.SerialNumberString.Count() == (SerialNumber.SER_PACKET_SIZE * 2))
            {
               this.Data.Encrypt();
               this.Data.ParseSerialNumber();
               NotifyPropertiesChanged<SerialNumber>(Data, Backup);
            }
         }
      }
      #endregion

      #region commands execute
      RelayCommand _Write;
      /// <summary>
      /// Gets the relay command for writing the serial number onto the product
      /// </summary>
      public ICommand Write
      {
         get
         {
            if (this._Write == null)
            {
               this._Write = new RelayCommand(
                  param =>
                  {
                     // Mandrill
                     if (Product.IsSwitchFamily)
                     {
                        // Switch products are written through a command built from BinaryStr, so
                        // BinaryStr must already hold the encrypted form.
                        SwitchSerialNumberCommand cmd = new SwitchSerialNumberCommand(Product, ECommandMode.Write, BinaryStr, true);   // contain everything about the settings
                        cmd.Compile();
                        cmd.Execute();
                     }
                     // Optronics
                     else if (Product.IsRxTx || Product.IsProgrammerBoard)
                     {
                        if (Product.Eeprom == null)
                           this._Write.Worker.ReportProgress(0, "No eeprom support on this board: unable to write serial number");
                        else
                        {
                           Product.Eeprom.WriteSerialNumber(Data.Binary, _Write.Worker);
                           // After an EEPROM write the backup points at the same object as Data,
                           // so later changes to Data alter both.
                           this.Backup = this.Data;
                           this.NotifyPropertyChanged("Date");
                           this.NotifyPropertyChanged("Fabric");
                           this.NotifyPropertyChanged("Id");
                           this.NotifyPropertyChanged("Binary");
                           this.NotifyPropertyChanged("BinaryStr");
                           this.NotifyPropertyChanged("SerialNumberString");

                           this._Write.Worker.ReportProgress(100, "Serial number has been changed!");
                        }
                     }

                  },
                  (param) => Product != null,
                  (progress) =>
                  {
                     // Only progress reports that carry a string reach the log.
                     if (progress.UserState is string)
                     {
                        Mvm.Logger.Log = new LogEntry(EStatusId.USB.ToString(), LogEntryStatus.Ok, (string)progress.UserState);
                     }
                  },
                  terminate =>
                  {

                  });
            }
            return this._Write;
         }
      } 
      #endregion

   }
}
