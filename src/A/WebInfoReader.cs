/*
 * Fetches purchase and announcement data for a form. It posts form id, help key, a day count and a
 * language value to an address from UrlHelper.GetUrl, then deserializes the UTF-8 reply. Each
 * public method tries a primary source and then a fallback, and the purchase path finally builds
 * its result from the form's AdSettings. The day count is 99 when the status is unlocked;
 * otherwise it is the whole days left, with values of zero or less raised by one. The read methods
 * swallow their own errors, so a failed read shows up only as null or false.
 */
using ZalriDor;
using System;
using System.Collections.Specialized;
using ZalriDor.Security.Client.Helpers;

namespace A
{
	/// <summary>
	/// Reads the purchase and announcement options from the server.
	/// </summary>
    public class WebInfoReader
    {
        public WebInfoReader() { }

        /// <summary>
        /// These names are passed as the option or url argument to UrlHelper.GetUrl, which returns
        /// the address actually posted to.
        /// </summary>
        private static System.String buyOptionUrl = "https://tm.zalridor.com:443/MainOptionBuy.jsp";
        private static System.String buyOptionFallbackUrl = "https://tm.zalridor.com:443/MainOptionBuy.jsp";
        private static System.String announceUrl = "https://tm.zalridor.com:443/info";
        private static System.String announceFallbackUrl = "http://tm.zalridor.com:80/info";

        /// <summary>
        /// Read the buyweb info 
        /// </summary>
        public static BuyWebInfo getBuyWebInfo(int apFormID, String helpKey) 
        {

            // Stays null when the form has no AdSettings, or when dynamic options are on but
            // MessageBoxHelper reports the machine offline.
            BuyWebInfo bi = null;
            AdSettings formInfo = UrlHelper.GetAdSettings(apFormID);
            if (formInfo != null)
            {
                if (formInfo.UseDynamic) 
                {
                    if (MessageBoxHelper.IsOnLine()) 
                    {
                        // Ask for how many days are left
                        int iDays = 99;   // We don't know how many days, but its as many needed for the "red" status
                        SubscriptionStatusInfo ch = NB.CA(apFormID);
                        if (SubscriptionStatus.IDS_UNLOCKED != ch.Status) 
                        {
                            // Truncating division into whole days: 2000 minutes gives 1.39, so 1;
                            // 500 minutes gives 0.35, so 0.
                            iDays = (int) (ch.MinutesLeft/60.0/24.0);
                            // Values of zero or less rise by one: 0 becomes 1 and -2 becomes -1.
                            iDays = ( iDays > 0 ? iDays: iDays+1);
                        }
                        // Get the option
                        bi = readBuyWebInfo(apFormID,helpKey, iDays, buyOptionUrl); 
                        // Some last-resort values
                        if (bi == null)
                        {
                            bi = readBuyWebInfo(
                                apFormID,
                                helpKey, 
                                iDays,
                                buyOptionFallbackUrl
                                );
                        }
                        // Reached when both reads returned null. The result then comes from the
                        // configured AdSettings instead.
                        if (null == bi)
                        {
                            // Create a default buy option
                            bi = new BuyWebInfo();
                            // An embedded address of any length turns on UseEmbedded. A null
                            // EmbeddedUrl would throw here.
                            bi.UseEmbedded = formInfo.EmbeddedUrl.Length>0;
                            bi.BrowserUrl = formInfo.BrowserUrl ;
                            bi.EmbeddedUrl = formInfo.EmbeddedUrl ;
                        }
                    }
                } else 
                {
                    // Create a default buy option
                    bi = new BuyWebInfo();
                    bi.UseEmbedded = formInfo.EmbeddedUrl.Length>0;
                    bi.BrowserUrl = formInfo.BrowserUrl ;
                    bi.EmbeddedUrl = formInfo.EmbeddedUrl ;
                }
            }
            return bi;
        }
        private static BuyWebInfo readBuyWebInfo(int apFormID, String helpKey, int iDays, String option) 
        {
            // Get the option
            BuyWebInfo bi = null;
            try 
            {
                NameValueCollection nameValues = new NameValueCollection();	
                nameValues.Add("formid", apFormID.ToString());
                nameValues.Add("helpkey", helpKey);
                nameValues.Add("days", iDays.ToString());
                // The buy request sends the UI culture's two-letter code in the language field.
                // The announcement request sends landingPage in that field instead.
                nameValues.Add("language", System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
                System.Net.WebClient req = new System.Net.WebClient();	
                try 
                {
                    String url = UrlHelper.GetUrl(apFormID, option);
                    // UploadValues posts the values form-encoded. A network or HTTP failure throws
                    // here and is caught below, leaving bi null.
                    byte[] responseData = req.UploadValues( url ,"POST", nameValues);
                    String responseString;
                    responseString = System.Text.Encoding.UTF8.GetString(responseData);
                    if (responseString != null)
                        bi = ObjectSerializer<BuyWebInfo>.DeserializeObjectFromString(responseString);
                } 
                finally
                {
                    req.Dispose();
                }
            } 
            catch 
            {
            }
            // Null on any failure, which getBuyWebInfo treats as the signal to move on to the next
            // source.
            return bi;
        }

        /// <summary>
        /// With force set, the server is asked even when the status is SubscriptionStatus.IDS_UNLOCKED, using 99 days. The
        /// method returns null when MessageBoxHelper.IsOnLine() is false or nothing is requested.
        /// </summary>
        public static AnnounceInfo GetAnnounceInfo(int apFormID, String helpKey,String landingPage, bool force)
        {
            AnnounceInfo ret = null;
            if (MessageBoxHelper.IsOnLine()) 
            {

                // Ask for how many days are left
                SubscriptionStatusInfo ch = NB.CA(apFormID);
                // Without force, an unlocked status requests nothing and ret stays null.
                if (force || SubscriptionStatus.IDS_UNLOCKED != ch.Status)
                {
                    int iDays;
                    if (SubscriptionStatus.IDS_UNLOCKED != ch.Status) 
                    {
                        iDays = (int) (ch.MinutesLeft/60.0/24.0);
                        iDays = ( iDays > 0 ? iDays: iDays+1);
                    } else 
                    {
                        // We don't know how many days, but its as many needed for the "red" status
                        iDays = 99;   
                    }

                    // The fallback runs only when the first read reports failure, not when it
                    // succeeded but deserialized to null.
                    if (!readAnnounceInfo(apFormID, helpKey, iDays,  landingPage, announceUrl, out ret))
                    {
                        // Its return value is ignored; ret holds whatever the fallback produced,
                        // and null if it failed.
                        readAnnounceInfo(apFormID, helpKey, iDays,  landingPage, announceFallbackUrl, out ret);
                    }
                }
            }
            return ret;
        }

        private static bool readAnnounceInfo(int apFormID, String helpKey, int iDays, String landingPage, String url, out AnnounceInfo ai)
        {
            bool ret = false;
            ai = null;
            // Get the option
            try 
            {
                NameValueCollection nameValues = new NameValueCollection();	
                nameValues.Add("formid", apFormID.ToString());
                nameValues.Add("helpkey", helpKey);
                nameValues.Add("days", iDays.ToString());
                nameValues.Add("language", landingPage);
                using (System.Net.WebClient req = new System.Net.WebClient()) 
                {
                    String requrl = UrlHelper.GetUrl(apFormID, url);
                    byte[] responseData = req.UploadValues(requrl ,"POST", nameValues);
                    String responseString;
                    responseString = System.Text.Encoding.UTF8.GetString(responseData);
                    if (responseString != null)
                    {
                        ai = ObjectSerializer<AnnounceInfo>.DeserializeObjectFromString(responseString);
                    }
                    // Set once a reply has been read, even if it deserialized to null. An
                    // exception anywhere above skips this, so the method returns false.
                    ret = true;
                }
            } 
            catch 
            {
            }
            return ret;
        }
    }
}
