/*
 * Documentation page that opens the online manual in its browser when it is constructed.
 */
namespace FlaxClient.UI
{
    /// <summary>
    /// Documentation page.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.UserControl" />
    internal sealed class LearnPage : BrowserPage
    {
        public LearnPage(MainWindow mainWindow) : base(mainWindow)
        {
            Text = "Learn";
            OpenPage("https://docs.engine-vendor.example/manual/index.html");
        }
    }
}
