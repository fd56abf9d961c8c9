using GalaSoft.MvvmLight.Messaging;
using ViewModel.Messenger;

namespace ViewModels.Handlers
{
    /// <summary>
    /// Shows messages to the user by sending a translated ShowDialogMessage through the default
    /// Messenger; the window that receives it shows the dialog.
    /// </summary>
    public static class MessageHandler
    {
        public static void ShowErrorMessage(string header, string message)
        {
            ShowDialogMessage(header, message, ButtonsEnum.Ok, ImageEnum.Error);
        }

        public static void ShowExplamationMessage(string header, string message)
        {
            ShowDialogMessage(header, message, ButtonsEnum.Ok, ImageEnum.Exclamation);
        }

        /// <summary>
        /// True unless a receiver set Cancel, which is how a No or Cancel answer comes back.
        /// </summary>
        public static bool ShowDialogMessage(string header, string message, ButtonsEnum buttons, ImageEnum image)
        {
            var dialog = new ShowDialogMessage(StaticTranslations.Instance.Translate(header), StaticTranslations.Instance.Translate(message), buttons, image);
            Messenger.Default.Send(dialog);
            return !dialog.Cancel;
        }

        /// <summary>
        /// Tells the switchboard views that another employee is selected.
        /// </summary>
        public static void SwitchboardSelectedContactChanged()
        {
            Messenger.Default.Send(new NotificationMessage(nameof(SwitchboardSelectedContactChanged)));
        }
    }
}
