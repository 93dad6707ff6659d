using System.Windows.Forms;
using ZalriDor;
using ZalriDor.Security.Client.Helpers;

namespace A
{
    /// <summary>
    /// Holds the service address that the web-service clients use, and starts the buy page.
    /// </summary>
    public class UrlHelper
    {
        private static string packageLocation = StringTable.Get(2397);

        /// <summary>
        /// The language the host set in MessageBoxHelper.DefaultLanguage.
        /// </summary>
        public static string Language
        {
            get { return MessageBoxHelper.DefaultLanguage; }
        }

        public static string GetServiceUrl(int productId)
        {
            return packageLocation;
        }

        public static string GetUrl(int productId, string url)
        {
            return url;
        }

        /// <summary>
        /// Switches the service address; NB and MessageBoxHelper alternate between two.
        /// </summary>
        public static void SetPackageLocation(string location)
        {
            packageLocation = location;
        }

        public static AdSettings GetAdSettings(int productId)
        {
            AdSettings settings = new AdSettings();
            settings.ProductID = productId;
            return settings;
        }

        /// <summary>
        /// Shows the buy page that WebInfoReader finds for the product: in the embedded buy form
        /// when it has an embedded address, else in the browser.
        /// </summary>
        public static void ShowBuyPage(Form owner, string title, int productId, string helpKey)
        {
            BuyWebInfo info = WebInfoReader.getBuyWebInfo(productId, helpKey);
            if (info == null)
            {
                return;
            }
            if (info.UseEmbedded)
            {
                BuyForm form = new BuyForm();
                form.Text = title;
                form.setBuyWebInfo(info);
                form.ShowDialog(owner);
            }
            else
            {
                MessageBoxHelper.ShowUrl(owner, info.BrowserUrl);
            }
        }
    }
}
