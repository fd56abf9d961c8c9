using GalaSoft.MvvmLight;

namespace ViewModels.Switchboard
{
    /// <summary>
    /// The view model of the message template editor, which is not part of this code; only the
    /// validator interface names it.
    /// </summary>
    public class MessageTemplatesViewModel : ViewModelBase
    {
    }
}
