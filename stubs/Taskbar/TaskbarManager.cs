// Stand-in for the Windows API Code Pack taskbar API: the Windows taskbar is part of the host
// shell, which is not rebuilt here. It keeps the progress that the launcher reports for a window,
// so the state can be read back, and shows it nowhere.
using System;
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    /// <summary>
    /// The states of a taskbar button's progress bar.
    /// </summary>
    public enum TaskbarProgressBarState
    {
        NoProgress = 0,
        Indeterminate = 1,
        Normal = 2,
        Error = 4,
        Paused = 8,
    }

    /// <summary>
    /// Keeps the progress state and value of each window's taskbar button.
    /// </summary>
    public class TaskbarManager
    {
        private static readonly TaskbarManager _instance = new TaskbarManager();
        private readonly Dictionary<IntPtr, TaskbarProgressBarState> _states = new Dictionary<IntPtr, TaskbarProgressBarState>();
        private readonly Dictionary<IntPtr, int> _values = new Dictionary<IntPtr, int>();

        /// <summary>
        /// Gets the taskbar of this session.
        /// </summary>
        public static TaskbarManager Instance => _instance;

        /// <summary>
        /// Sets the progress state of the window's button; NoProgress also clears its value.
        /// </summary>
        public void SetProgressState(TaskbarProgressBarState state, IntPtr windowHandle)
        {
            lock (_states)
            {
                _states[windowHandle] = state;
                if (state == TaskbarProgressBarState.NoProgress)
                    _values.Remove(windowHandle);
            }
        }

        /// <summary>
        /// Sets the progress value of the window's button as a part of the maximum, in percent.
        /// </summary>
        public void SetProgressValue(int currentValue, int maximumValue, IntPtr windowHandle)
        {
            lock (_states)
            {
                _values[windowHandle] = maximumValue <= 0 ? 0 : Math.Max(0, Math.Min(100, currentValue * 100 / maximumValue));
            }
        }
    }
}
