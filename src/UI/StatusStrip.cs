/*
 * Bottom bar, 20 pixels high, that shows the running job's status text and a small progress bar
 * and mirrors the progress on the parent window's taskbar button. JobsManager events update the
 * shared _status and _progress fields and request a repaint; OnPaint draws only while _status is
 * non-null. Taskbar calls go through Invoke, so they run on the UI thread and need a created
 * handle and a parent.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using FlaxClient.Engine.Jobs;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace FlaxClient.UI
{
    internal sealed class StatusStrip : UserControl
    {
        private string _status;
        private float _progress;

        public StatusStrip()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            Dock = DockStyle.Bottom;

            BackColor = Style.PrimaryColor;
            Height = 20;

            // The singleton keeps these handlers, so Dispose removes them to stop events from
            // reaching a disposed control.
            Engine.JobsManager.Instance.JobStart += OnJobStart;
            Engine.JobsManager.Instance.JobProgress += OnJobProgress;
            Engine.JobsManager.Instance.JobEnd += OnJobEnd;
        }

        protected override void Dispose(bool disposing)
        {
            Engine.JobsManager.Instance.JobStart -= OnJobStart;
            Engine.JobsManager.Instance.JobProgress -= OnJobProgress;
            Engine.JobsManager.Instance.JobEnd -= OnJobEnd;

            base.Dispose(disposing);
        }

        private void OnJobStart(Job job)
        {
            _status = job.Name;
            _progress = 0;
            Invoke(new MethodInvoker(() => TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Normal, this.Parent.Handle)));
            Invalidate();
        }

        private void OnJobProgress(Job job, float progress)
        {
            // Progress is a percentage: 42.7 gives 'Name... (42%)' and a taskbar value of 42 of
            // 100.
            _status = $"{job.Name}... ({(int)progress}%)";
            _progress = progress;
            Invoke(new MethodInvoker(() => TaskbarManager.Instance.SetProgressValue((int)_progress, 100, this.Parent.Handle)));
            Invalidate();
        }

        private void OnJobEnd(Job job)
        {
            // A null status hides the bar; _progress keeps its value until the next start resets
            // it to 0.
            _status = null;
            Invoke(new MethodInvoker(() => TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.NoProgress, this.Parent.Handle)));
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            var graphics = pevent.Graphics;

            // Prepare
            graphics.SmoothingMode = SmoothingMode.HighSpeed;

            // Draw status
            if (_status != null)
            {
                // Get progress bar bounds
                const int progressWidth = 100;
                // The fill spans the 98-pixel interior, so 50 percent gives 49 pixels.
                var progressWidthFill = (int)((_progress / 100.0f) * (progressWidth - 2));
                var width = Width;
                // The bar is 100 by 16 pixels, 3 pixels from the right edge and 2 from the top.
                // The fill sits inside a 1-pixel margin, so it is 14 pixels high.
                Rectangle progressRect = new Rectangle(width - 3 - progressWidth, 2, progressWidth, 16);
                Rectangle progressFillRect = new Rectangle(progressRect.X + 1, progressRect.Y + 1, progressWidthFill, progressRect.Height - 2);

                // Get status label bounds
                var statusRect = new Rectangle(5, 0, Width - 10 - progressWidth - 4, Height);

                // Draw
                graphics.DrawString(_status, Style.FontSmall, Style.TextPrimaryBrush, statusRect, Style.FormatRightMiddle);
                // The background is drawn first so the fill paints over it.
                graphics.FillRectangle(Style.BackgroundBrush, progressRect);
                graphics.FillRectangle(Style.ProgressBrush, progressFillRect);
            }
        }
    }
}
