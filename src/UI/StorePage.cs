/*
 * Browser tab titled Store that opens Constants.FrontendUrl itself.
 */
namespace FlaxClient.UI
{
    internal sealed class StorePage : BrowserPage
    {
        public StorePage(MainWindow mainWindow) : base(mainWindow)
        {
            Text = "Store";

            OpenPage(Constants.FrontendUrl);
        }
    }
}
