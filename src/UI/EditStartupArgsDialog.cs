using System.Drawing;
using System.Windows.Forms;

namespace FlaxClient.UI
{
    /// <summary>
    /// Dialog for editing the engine startup arguments.
    /// </summary>
    internal sealed class EditStartupArgsDialog : DialogBase
    {
        private readonly TextBox _textBox;

        /// <summary>
        /// Gets or sets the arguments.
        /// </summary>
        public string Args
        {
            get => _textBox.Text;
            // Null becomes empty, so Args always reads back a string.
            set => _textBox.Text = value ?? string.Empty;
        }

        public EditStartupArgsDialog()
            : base(new Size(480, 110))
        {
            // 12 px margins in the 480 px width (12 + 456 + 12); anchored right, the box stretches
            // with the dialog.
            _textBox = new TextBox
            {
                Location = new Point(12, 12),
                Size = new Size(456, 20),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            };
            var ok = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(312, 72),
                Size = new Size(75, 24),
                BackColor = SystemColors.Control,
            };
            // Cancel ends at 393 + 75 = 468, the same 12 px right margin as the text box.
            var cancel = new Button
            {
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                Location = new Point(393, 72),
                Size = new Size(75, 24),
                BackColor = SystemColors.Control,
            };
            Controls.Add(_textBox);
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter clicks OK and Esc clicks Cancel; each button's DialogResult closes the dialog
            // with that result.
            AcceptButton = ok;
            CancelButton = cancel;

            Name = "EditStartupArgsDialog";
            Text = "Edit startup args";
            ResumeLayout(false);
        }
    }
}
