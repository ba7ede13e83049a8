/*
 * Handles mouse and focus events for one preset entry in a list. A double-click on the preset
 * image runs the view model's picture-change command, then shows or hides the sibling text block
 * depending on whether the default picture is still in use. Focusing the name box makes this
 * preset the selected one in the parent view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObvaVo.Switch.ViewModel;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    ///     Interaction logic for PresetItemTemplate.xaml
    /// </summary>
    public partial class PresetItemTemplate : UserControl
    {
        public PresetItemTemplate()
        {
            InitializeComponent();
        }

        private void picPreset_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2 &&
                DataContext is PresetViewModel)
            {
                // The command's CanExecute is checked first, so a disabled command is never run.
                var pvm = (PresetViewModel) ((Image) sender).DataContext;
                if (pvm.ChangePresetPicture.CanExecute(null))
                    pvm.ChangePresetPicture.Execute(null);

                foreach (UIElement ui in (((Image) sender).Parent as Grid).Children)
                {
                    // Only the first TextBlock in the image's parent Grid is updated; it is
                    // visible only while the picture still contains the default picture.
                    if (ui is TextBlock)
                    {
                        (ui as TextBlock).Visibility = (pvm.Picture.Contains(pvm.DefaultPicture))
                            ? Visibility.Visible
                            : Visibility.Hidden;
                        break;
                    }
                }
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).DataContext is PresetViewModel)
            {
                var pvm = (PresetViewModel) (sender as TextBox).DataContext;
                // Focusing this preset's text box selects it in the parent view model.
                pvm.Psvm.CurrentlySelectedPreset = pvm;
            }
        }
    }
}
