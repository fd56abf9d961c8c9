/*
 * Button sets for a prompt, with NoButton meaning no buttons at all.
 */
namespace ViewModel.Messenger
{
    public enum ButtonsEnum
    {
        Ok,
        OkCancel,
        YesNo,
        NoButton
    }
}
