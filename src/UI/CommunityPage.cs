/*
 * Browser tab titled Community that opens the launcher community page under Constants.FrontendUrl.
 */
using System.Windows.Forms;
using FlaxClient.Engine;

namespace FlaxClient.UI
{
    internal sealed class CommunityPage : BrowserPage
    {
        public CommunityPage(MainWindow mainWindow) : base(mainWindow)
        {
            Text = "Community";

            OpenPage(Constants.FrontendUrl + "/launcher/community");
        }
    }
}
