using System.Windows;

namespace BrareMex.App.Views.MessageBox
{
    /// <summary>
    /// The message box of DialogService: OK alone for an alert, OK and Cancel for a confirm, no
    /// buttons for a box that shows while work goes on and closes through Close_Box.
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow(string message, bool withCancel, bool withButtons = true)
        {
            InitializeComponent();
            MessageText.Text = message;
            CancelButton.Visibility = withCancel ? Visibility.Visible : Visibility.Collapsed;
            Buttons.Visibility = withButtons ? Visibility.Visible : Visibility.Collapsed;
        }

        public void Close_Box() => Close();

        private void OkButton_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
