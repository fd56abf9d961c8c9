
namespace ViewModels
{
    /// <summary>
    /// Handles a busylightdevice
    /// </summary>
    public interface ILightHandler : IHandler
    {
        /// <summary>
        /// Reports the old and new colour as hex strings.
        /// </summary>
        event LightChanged LightChangedEvent;
    }
}
