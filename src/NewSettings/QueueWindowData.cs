/*
 * Stores a queue window's company, queue name and position. The position starts as a fresh
 * instance rather than null.
 */
using Models;

namespace NewSettings
{
    public class QueueWindowData
    {
        private WindowPosition _windowPosition = new WindowPosition();

        #region Properties
        public int company { get; set; }

        public string queuename { get; set; }

        public WindowPosition WindowPosition
        {
            get => _windowPosition;
            // Any assignment, including null, replaces the stored position.
            set { if (_windowPosition != value) _windowPosition = value; }
        }

        #endregion Properties
    }
}
