using System;
using System.Windows.Media;

namespace GameDefinition
{
    /// <summary>
    /// Loop for game. Updates every time before frame is regenerated.
    /// </summary>
    class GameLoop : IDisposable
    {
        /// <summary>
        /// Last update time.
        /// </summary>
        private DateTime lastUpdateTime = DateTime.MinValue;
        /// <summary>
        /// True only while BeforeRender is attached to CompositionTarget.Rendering.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Functions to call after stop or start.
        /// </summary>
        public delegate void IsRunningChangedDelegate(bool isEnabled);
        /// <summary>
        /// Functions to call before update.
        /// </summary>
        public delegate void UpdateDelegate(TimeSpan elapsedTime);
        /// <summary>
        /// Functions to call before update.
        /// </summary>
        public event UpdateDelegate Update;
        /// <summary>
        /// Functions to call after stop or start.
        /// </summary>
        public event IsRunningChangedDelegate IsRunningChanged;
        /// <summary>
        /// Access to is running property.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return isRunning;
            }
            set
            {
                if (value)
                    Start();
                else
                    Stop();
            }
        }
        /// <summary>
        /// Calls every time before frame is regenerated.
        /// </summary>
        private void BeforeRender(object sender, EventArgs e)
        {
            if (Update != null)
            {
                // The first frame after Start measures from the time Start was called, not from
                // DateTime.MinValue.
                TimeSpan dif = DateTime.Now - lastUpdateTime;
                // DateTime.Now is read a second time here, so the next interval begins slightly
                // after this one ended.
                lastUpdateTime = DateTime.Now;
                Update(dif);
            }
        }
        /// <summary>
        /// Start loop.
        /// </summary>
        public void Start()
        {
            // Reset even if the loop is already running, so calling Start again makes the next
            // interval begin now.
            lastUpdateTime = DateTime.Now;
            // The guard keeps the handler from being attached twice, which would run Update twice
            // per frame.
            if (isRunning)
                return;
            CompositionTarget.Rendering += BeforeRender;
            isRunning = true;
            if (IsRunningChanged != null)
                IsRunningChanged(true);
        }
        /// <summary>
        /// Stops loop.
        /// </summary>
        public void Stop()
        {
            // Stop on a loop that is not running does nothing and raises no IsRunningChanged.
            if (!isRunning)
                return;
            CompositionTarget.Rendering -= BeforeRender;
            isRunning = false;
            if (IsRunningChanged != null)
                IsRunningChanged(false);
        }
        /// <summary>
        /// Stops loop.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
