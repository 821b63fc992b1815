/*
 * Runs the new-project dialog as a local web page in an embedded Chromium browser, and exposes a
 * templates object that the page's script calls into. Through that object the page reads the
 * template list by index, gets a default name and path, and opens a native folder picker. Its
 * final call is CreateProject, which validates the input, creates the project and closes the
 * dialog. Template indexes are positions in PackagesManager's ProjectTemplates sequence, so the
 * page and the wrapper rely on the same order.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CefSharp;
using FlaxClient.Browser;
using FlaxClient.Utilities;
using FlaxClient.UI;

namespace FlaxClient.Engine
{
    internal sealed class NewProjectDialog : DialogBase
    {
        /// <summary>
        /// Package to preselect in the page's template list; may be null.
        /// </summary>
        private Package _initialSelected;
        private CefSharp.WinForms.ChromiumWebBrowser _browser;

        public NewProjectDialog(Package selected) : base(new Size(1034, 678))
        {
            _initialSelected = selected;

            // Update form properties
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(900, 300);

            // Prepare Chromium web browser
            _browser = new CefSharp.WinForms.ChromiumWebBrowser(string.Empty)
            {
                BrowserSettings = Tools.CreateBrowserSettings(),
                RequestHandler = new RequestHandler(),
                LifeSpanHandler = new LifeSpanHandler(),
                MenuHandler = new MenuHandler(),
                DragHandler = new DragHandler(),
            };
            _browser.Dock = DockStyle.Fill;
            Controls.Add(_browser);

            // Templates wrapper API for interop with scripts
            RegisterJsObject(_browser, "templates", new TemplatesWrapper(this));

            _browser.Load(BrowserPage.GetLocalPageUrl("new_project.html"));

            Name = "NewProjectDialog";
            Text = "Create new project";
            ResumeLayout(false);
        }

        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);

            _browser.Refresh();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Ensure to free resources
            _browser.Load(string.Empty);
            _browser.Dispose();

            base.OnClosed(e);
        }

        public void OnCreate(Project project)
        {
            // Script callbacks may arrive off the UI thread, so closing is marshalled onto the
            // dialog's thread.
            Tools.InvokeOnUiThreadIfRequired(this, () =>
            {
                Hide();
                Close();
            });
        }

        public class TemplatesWrapper
        {
            private NewProjectDialog _parent;

            private FolderBrowserDialog _selectFolderDialog;

            public TemplatesWrapper(NewProjectDialog parent)
            {
                _parent = parent;
            }

            /// <summary>
            /// Index of the preselected package within ProjectTemplates, or 0 when none was given
            /// or it is no longer in the list.
            /// </summary>
            public int InitialSelected
            {
                get
                {
                    var idx = 0;
                    if (_parent._initialSelected != null)
                    {
                        var i = PackagesManager.Instance.ProjectTemplates.ToList().IndexOf(_parent._initialSelected);
                        if (i != -1)
                            idx = i;
                    }

                    return idx;
                }
            }

            public int Count => PackagesManager.Instance.ProjectTemplates.Count();
            public string GetName(int index) => PackagesManager.Instance.ProjectTemplates.ElementAt(index).Name;
            public string GetIcon(int index) => PackagesManager.Instance.ProjectTemplates.ElementAt(index).IconTempPath;
            public string GetDesc(int index) => PackagesManager.Instance.ProjectTemplates.ElementAt(index).Description;

            public string GetDefaultPath()
            {
                return buildDefaultPath(GetDefaultName());
            }
            private string buildDefaultPath(string name)
            {
                return System.IO.Path.Combine(ProjectsManager.Instance.DefaultProjectFolder, name);
            }
            /// <summary>
            /// Picks the first of MyProject, MyProject1, MyProject2 and so on that has no existing
            /// folder under the default project folder. If MyProject and MyProject1 both exist, the
            /// result is MyProject2.
            /// </summary>
            public string GetDefaultName()
            {
                string name = "MyProject";
                int n = 1;
                while (System.IO.Directory.Exists(buildDefaultPath(name)))
                    name = "MyProject" + (n++);
                return name;
            }

            public void SelectFolder(string value)
            {
                // The picker is created once and reused, so later calls keep its settings and only
                // change the starting path.
                if (_selectFolderDialog == null)
                {
                    _selectFolderDialog = new FolderBrowserDialog();
                    _selectFolderDialog.Description = "Select project destination folder";
                    _selectFolderDialog.ShowNewFolderButton = true;
                    _selectFolderDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
                }

                _selectFolderDialog.SelectedPath = value;

                // The modal picker is shown on the dialog's UI thread, whichever thread the script
                // call came from.
                Tools.InvokeOnUiThreadIfRequired(_parent, select);
            }

            private void select()
            {
                if (_selectFolderDialog.ShowDialog() == DialogResult.OK)
                {
                    // The page's onFolderSelected receives the chosen path with every backslash
                    // replaced by '<', so each '<' there stands for a path separator.
                    var res = _selectFolderDialog.SelectedPath.Replace('\\', '<');
                    _parent._browser.ExecuteScriptAsync("onFolderSelected", res);
                }
            }

            public void CreateProject(int index, string name, string path)
            {
                // A folder that already holds a project is refused before the name is checked.
                if (ProjectsManager.Instance.FindProjectInFolder(path) != null)
                {
                    MessageBox.Show("Selected folder already contains a project.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Names must be one or more letters, digits, underscores or spaces: "My Game_2"
                // passes, while "My-Game" or an empty name is refused.
                if (!Regex.IsMatch(name, "^[a-zA-Z0-9_ ]+$"))
                {
                    MessageBox.Show("Given project name is invalid.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // ElementAt throws if the page passes an index outside the template list.
                var package = PackagesManager.Instance.ProjectTemplates.ElementAt(index);
                var project = ProjectsManager.Instance.CreateProject(package, name, path);
                _parent.OnCreate(project);
            }
        }
    }
}
