/*
 * Holds advertisement settings as plain get/set properties over private fields, with no validation
 * or logic beyond the defaults the constructor assigns.
 */
using System;

namespace A
{
    public class AdSettings
    {
        #region Fields

        bool _useAdDynamic = false;
        string _embeddedUrl;
        string _browserUrl;
        int _ProductID;
        string _AdType;
        int _AdId;
        string _reqDomain;

        #endregion

        #region CTORs

        /// <summary>
        /// Sets the defaults: dynamic mode off, an empty embedded URL, ad type "Splash" and ad ID
        /// 1. BrowserUrl and ReqDomain stay null, and ProductID stays 0.
        /// </summary>
        public AdSettings()
        {
                
            UseDynamic = false;
            EmbeddedUrl = String.Empty;
            AdType = @"Splash";
            AdId = 1;

        }

        #endregion

        #region Properties

        public bool UseDynamic
        {
            get { return _useAdDynamic; }
            set { _useAdDynamic = value; }
        }

        public string EmbeddedUrl
        {
            get { return _embeddedUrl; }
            set { _embeddedUrl = value; }
        }

        public string BrowserUrl
        {
            get { return _browserUrl; }
            set { _browserUrl = value; }
        }

        public int ProductID
        {
            get { return _ProductID; }
            set { _ProductID = value; }
        }

        public string AdType
        {
            get { return _AdType; }
            set { _AdType = value; }
        }

        public int AdId
        {
            get { return _AdId; }
            set { _AdId = value; }
        }

        /// <summary>
        /// The constructor does not set this, so it reads null until a caller assigns it.
        /// </summary>
        public string ReqDomain
        {
            get { return _reqDomain; }
            set { _reqDomain = value; }
        }

        #endregion
    }
}
