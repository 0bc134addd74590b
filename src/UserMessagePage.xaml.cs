/*
 * Shows a message window with a warning or error icon and a button set chosen from
 * MessageBoxButtons. Callers set IsError and Buttons after construction and before the window
 * loads, since Frame_Loaded reads them only then. Each button stores its answer in the static
 * Result and closes the window, so the caller reads UserMessagePage.Result afterwards. That value
 * is shared by every instance and keeps the last answer given.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;


namespace JALVAVEL.Setup.UI
{
    /// <summary>
    /// Interaction logic for UserMessagePage.xaml
    /// </summary>
    public partial class UserMessagePage : Window
    {
        /// <summary>
        /// Read only in Frame_Loaded, so a change after the window has loaded has no effect.
        /// </summary>
        public bool IsError = false;

        /// <summary>
        /// Static and never reset by this class, so closing the window other than by its buttons
        /// leaves the previous answer in place.
        /// </summary>
        public static new DialogResult Result = System.Windows.Forms.DialogResult.None;

        public MessageBoxButtons Buttons = MessageBoxButtons.OK;

        public UserMessagePage(string message, string title = null)
        {
            Loaded += Frame_Loaded;
            Unloaded += (sender, e) => this.Log(LogLevel.Verbose, $"Unloaded");

            InitializeComponent();

            // The window caption is always the product name; the title argument goes to the
            // in-page heading instead.
            Title = Resource.DisplayProductName;

            Text_1.Text = message;

            // A null or empty title collapses the heading so it takes no layout space.
            if (string.IsNullOrEmpty(title))
            {
                Title_0.Visibility = Visibility.Collapsed;
            }
            else
            {
                Title_0.Text = title;
            }
        }

        void Frame_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"Loaded");

            this.Log(LogLevel.Verbose, $@"""{Text_1.Text}""");

            // The icons use Hidden rather than Collapsed, so the unused icon still keeps its
            // layout space.
            ErrorIcon.Visibility = IsError ? Visibility.Visible : Visibility.Hidden;

            WarningIcon.Visibility = IsError ? Visibility.Hidden : Visibility.Visible;

            // All four buttons are collapsed first, and the switch then shows only the set for
            // Buttons; e.g. YesNoCancel shows Yes, No and Cancel.
            OkButton.Visibility = Visibility.Collapsed;
            CancelButton.Visibility = Visibility.Collapsed;
            YesButton.Visibility = Visibility.Collapsed;
            NoButton.Visibility = Visibility.Collapsed;

            switch (Buttons)
            {
                case MessageBoxButtons.OK:
                    OkButton.Visibility = Visibility.Visible;
                    break;

                case MessageBoxButtons.OKCancel:
                    OkButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    break;

                case MessageBoxButtons.YesNo:
                    YesButton.Visibility = Visibility.Visible;
                    NoButton.Visibility = Visibility.Visible;
                    break;

                case MessageBoxButtons.YesNoCancel:
                    YesButton.Visibility = Visibility.Visible;
                    NoButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    break;

                // Other values, such as AbortRetryIgnore, fall back to a single OK button.
                default:
                    OkButton.Visibility = Visibility.Visible;
                    break;
            }
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"OkButton_Click");

            // Result is set before Close, so the answer is in place once the window has closed.
            Result = System.Windows.Forms.DialogResult.OK;

            Close();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"CancelButton_Click");

            Result = System.Windows.Forms.DialogResult.Cancel;

            Close();
        }

        void YesButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"YesButton_Click");

            Result = System.Windows.Forms.DialogResult.Yes;

            Close();
        }

        void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"NoButton_Click");

            Result = System.Windows.Forms.DialogResult.No;

            Close();
        }
    }
}
