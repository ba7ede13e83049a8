/*
 * Wraps a TextBox named tbHexaValue so that it accepts only hexadecimal input and exposes that
 * input both as text and as an int. Preview handlers drop typed text that does not parse as hex
 * and block the Space key unless IsSpaceAllowed is true. Each change to the inner text is reported
 * again as the bubbling HexaTextChanged routed event, with the HexaBox as its source. HexaValue
 * converts through ConversionHelper in both directions and reads as zero when the text cannot be
 * converted.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObvaVo;

namespace ObvaVo.UI
{
	using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using ObvaVo;
    
    /// <summary>
    /// Interaction logic for HexaBox.xaml
    /// </summary>
    public partial class HexaBox : UserControl
    {
		#region GroupBy dependency property

		/// <summary>
		/// Int dependency property with default 0; its change callback has no body, so a new value
		/// is only stored.
		/// </summary>
		public static DependencyProperty GroupByProperty = DependencyProperty.Register(
			"GroupBy",
			typeof(int),
			typeof(HexaBox),
			new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnGroupByChanged)));

        private static void OnGroupByChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public int GroupBy
        {
            get { return (int)GetValue(GroupByProperty); }
            set { SetValue(GroupByProperty, value); }
        }
		#endregion
        
		#region IsSpaceAllowed dependency property

		/// <summary>
		/// Read by tbPreviewKeyDown each time a key is pressed, so a change takes effect on the
		/// next key press.
		/// </summary>
		public static DependencyProperty IsSpaceAllowedProperty = DependencyProperty.Register(
			"IsSpaceAllowed",
			typeof(bool),
			typeof(HexaBox),
			new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnSpaceAlowedChanged)));

        private static void OnSpaceAlowedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool IsSpaceAllowed
        {
            get { return (bool)GetValue(IsSpaceAllowedProperty); }
            set { SetValue(IsSpaceAllowedProperty, value); }
        }
		#endregion

        #region HexaTextChanged Event

        public delegate void HexaTextChangedEventHandler(object sender, HexaTextChangedEventArgs e);

        /// <summary>
        /// Carries the inner TextBox's original TextChangedEventArgs so that handlers can still
        /// inspect what changed in the text.
        /// </summary>
        public class HexaTextChangedEventArgs : RoutedEventArgs
        {
            public TextChangedEventArgs TextChangedEventArgs;

            public HexaTextChangedEventArgs(RoutedEvent routedEvent, TextChangedEventArgs textChangedEventArgs)
            : base(routedEvent)
            {
                this.TextChangedEventArgs=textChangedEventArgs;
            }
        }

        /// <summary>
        /// Uses the bubble strategy, so containers above the HexaBox can handle the event without
        /// subscribing to this instance.
        /// </summary>
        public static readonly RoutedEvent HexaTextChangedEvent = EventManager.RegisterRoutedEvent(
            "HexaTextChanged", RoutingStrategy.Bubble, typeof (HexaTextChangedEventHandler), typeof (HexaBox));
        
        public event HexaTextChangedEventHandler OnHexaTextChanged
        {
            add { AddHandler(HexaTextChangedEvent, value); }
            remove { RemoveHandler(HexaTextChangedEvent, value); }
        }

        /// <summary>
        /// Protected and virtual, so a derived control can change how the event is raised.
        /// </summary>
        protected virtual void RaiseHexaTextChangedEvent(TextChangedEventArgs textChangedEventArgs)
        {
            var newEventArgs = new HexaTextChangedEventArgs(HexaTextChangedEvent,textChangedEventArgs);
            RaiseEvent(newEventArgs);
        }
        

        #endregion
		#region StringValue property
        /// <summary>
        /// Reads and writes the inner TextBox directly, and writing it raises TextChanged and
        /// therefore HexaTextChanged.
        /// </summary>
        public string StringValue
        {
            get { return tbHexaValue.Text; }
            set { tbHexaValue.Text = value; }
        }

		#endregion

        #region HexaValue property

        /// <summary>
        /// Empty or malformed text reads as 0, the same as text that does hold zero.
        /// </summary>
        public int HexaValue
        {
            get
            {
                try
                {
                    return ConversionHelper.StringWithSpaceToInt32(tbHexaValue.Text);
                }
                catch (Exception)
                {
                    // Catches every exception type, so a failure in the conversion never reaches
                    // the caller.
                    return 0x0; 
                }
            }
            set
            {
                // The text is replaced with ConversionHelper's formatting of the value, so the
                // setter also fires HexaTextChanged.
                tbHexaValue.Text = ConversionHelper.Int32ToBytesString(value);    
            }
        }
		#endregion

		#region MaxLength property
		public int MaxLength
        {
            get { return tbHexaValue.MaxLength; }
            set { tbHexaValue.MaxLength = value; }
        }

		#endregion

		#region TextBox property
		/// <summary>
		/// Exposes the inner box itself, so callers can change any of its properties, including the
		/// ones this control sets.
		/// </summary>
		public TextBox TextBox
        {
            get { return tbHexaValue; }
        }
		#endregion

		#region Methods
		public HexaBox()
        {
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// TryParse with HexNumber accepts hex digits, for example "a" parses to 10 and is let
        /// through, while "g" fails and the input is dropped.
        /// </summary>
        private void tbPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Int16 returnedValue;

            // Int16 limits a single input string to four hex digits, so pasted text of five or
            // more digits overflows and is rejected.
            if (!Int16.TryParse(e.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out returnedValue))
            {
                e.Handled = true;
            }
        }


        void tbPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked at the key level, and it is let through only when IsSpaceAllowed is
            // true.
            if (!IsSpaceAllowed && (e.Key == Key.Space))
            {
                e.Handled = true;
            }
        }

        private void tbHexaValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the original TextChanged event bubbling after this handler runs.
            e.Handled = false;
            // Makes handlers above see the HexaBox as the sender's source instead of the inner
            // TextBox.
            e.Source = this;
            StringValue = tbHexaValue.Text;
            // Runs after the text has changed, so handlers that read StringValue or HexaValue see
            // the new text.
            RaiseHexaTextChangedEvent(e);
        }

        #endregion
		#endregion

	}
}
