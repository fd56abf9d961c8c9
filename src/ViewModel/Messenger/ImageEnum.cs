/*
 * The five image kinds a message can show, Error through Warning.
 */
namespace ViewModel.Messenger
{
    public enum ImageEnum
    {
        Error,
        Information,
        Exclamation,
        Question,
        Warning
    }
}
