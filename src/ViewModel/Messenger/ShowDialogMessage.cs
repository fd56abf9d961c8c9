/*
 * A message that carries a dialog's header, text, buttons, image, flash flag and an optional extra
 * button's text and action.
 */
using System;

namespace ViewModel.Messenger
{
	public class ShowDialogMessage
	{
		public bool FlashWindow { get; private set; }

		public string Message { get; private set; }

		public string Header { get; private set; }

		public ButtonsEnum Buttons { get; private set; }

		public ImageEnum Image { get; private set; }

		/// <summary>
		/// This is the only publicly settable property; every other property is fixed at
		/// construction.
		/// </summary>
		public Boolean Cancel { get; set; }

        public string ButtonText { get; private set; }

        public Action ButtonAction { get; private set; }

        /// <summary>
        /// All three constructors route through here. The shorter ones pass false for flashWindow
        /// and null for the button text and action.
        /// </summary>
        private void Constructor(string header, string message, ButtonsEnum buttons, ImageEnum image, bool flashWindow, string buttonText, Action buttonAction)
        {
            this.Header = header;
            this.Message = message;
            this.Buttons = buttons;
            this.Image = image;
            this.FlashWindow = flashWindow;
			this.ButtonText = buttonText;
            this.ButtonAction = buttonAction;
        }

    public ShowDialogMessage(string header, string message, ButtonsEnum buttons, ImageEnum image)
		{
            Constructor(header, message, buttons, image, false, null, null);
		}

        public ShowDialogMessage(string header, string message, ButtonsEnum buttons, ImageEnum image, bool flashWindow)
		{
			Constructor(header, message, buttons, image, flashWindow, null, null);
		}

        public ShowDialogMessage(string header, string message, ButtonsEnum buttons, ImageEnum image, bool flashWindow, string buttonText, Action buttonAction)
        {
            Constructor(header, message, buttons, image, flashWindow, buttonText, buttonAction);
        }
    }
}
