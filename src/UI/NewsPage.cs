/*
 * Browser tab titled News that opens the launcher news page under Constants.FrontendUrl.
 */
namespace FlaxClient.UI
{
    internal sealed class NewsPage : BrowserPage
    {
        public NewsPage(MainWindow mainWindow) : base(mainWindow)
        {
            Text = "News";

            OpenPage(Constants.FrontendUrl + "/launcher/news");
        }
    }
}
