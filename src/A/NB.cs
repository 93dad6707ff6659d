using ZalriDor.Security.com.zalridor.ServerTime;
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Net;

namespace A
{
    public class NB
    {
        /// <summary>
        /// The cache lives for the whole process. Once set, either from the server or from a
        /// fallback clock, it is returned unchanged on every later call, so minutes-left values are
        /// measured against that first time.
        /// </summary>
        private static bool hasServerTime = false;
        private static System.DateTime cachedServerTime;
        private static string productElement = IE.CA(4758);
        private static string dataElement = IE.CA(5984);
        private static string machineElement = IE.CA(6013);
        private const int LongTimeout = 10000;

        protected NB()
        {
        }

        /// <summary>
        /// Builds a signed request that carries the stored activation key. It is allowed only when
        /// the best saved state is TA, NA, IA or CA; any other state throws. The key comes from the
        /// slot scan below, unless MB.GO is set.
        /// </summary>
        public static string CA(int productId, string data, out string signature)
        {
            string qc = string.Empty;
            signature = string.Empty;
            CB cb = NB.CA(productId);
            if (cb.Status == AB.TA || cb.Status == AB.NA || cb.Status == AB.IA || cb.Status == AB.CA)
            {
                // The activation key is the only extra field here, with no compression. The
                // signature comes back through the out parameter from OA.
                qc = NB.OA(productId, data, cb.ActivationKey, string.Empty, string.Empty, string.Empty, false, false, out signature);
                return qc;
            }
            throw new System.Exception(MB.CA(IE.CA(942)));
        }

        /// <summary>
        /// Reads a server reply and stores it. It returns true only when the reply carries no error
        /// flag, holds a key, the key's signature checks out, and StoreActivation accepts it. In
        /// every other case the reason is left in message.
        /// </summary>
        public static bool CA(int productId, string response, bool encrypted, out string message)
        {
            bool qc = false;
            message = string.Empty;
            string text;
            if (encrypted)
            {
                // The reply is decoded with the product-specific key. Unencrypted replies are
                // parsed as they are.
                text = GB.OA(response, MB.kf(productId));
            }
            else
            {
                text = response;
            }
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            // Malformed XML throws out of this method; it is not caught here.
            xmlDocument.LoadXml(text);
            bool flag = false;
            System.Xml.XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(IE.CA(5004));
            // The first element acts as an error flag. When it is missing, the reply is treated as
            // flagged, so nothing is stored.
            if (xmlNodeList.Count > 0)
            {
                // Boolean.Parse accepts only "True" or "False" (in any case), and throws on
                // anything else.
                flag = System.Boolean.Parse(xmlNodeList[0].InnerText);
                if (flag)
                {
                    xmlNodeList = xmlDocument.GetElementsByTagName(IE.CA(5015));
                    if (xmlNodeList.Count > 0)
                    {
                        // The server message is UTF-16 text in Base64, matching the encoding used
                        // for the extra fields in OA.
                        byte[] bytes = System.Convert.FromBase64String(xmlNodeList[0].InnerText);
                        UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
                        message = unicodeEncoding.GetString(bytes);
                    }
                    else
                    {
                        message = IE.CA(5032);
                    }
                }
            }
            else
            {
                flag = true;
                message = IE.CA(5032);
            }
            if (!flag)
            {
                xmlNodeList = xmlDocument.GetElementsByTagName(IE.CA(5105));
                if (xmlNodeList.Count > 0)
                {
                    string key = xmlNodeList[0].InnerText;
                    string pk = string.Empty;
                    xmlNodeList = xmlDocument.GetElementsByTagName(IE.CA(5126));
                    if (xmlNodeList.Count > 0)
                    {
                        pk = xmlNodeList[0].InnerText;
                    }
                    string pk2 = string.Empty;
                    xmlNodeList = xmlDocument.GetElementsByTagName(IE.CA(5153));
                    if (xmlNodeList.Count > 0)
                    {
                        pk2 = xmlNodeList[0].InnerText;
                    }
                    // When pk is present it is verified in the first mode. Otherwise pk2 is
                    // verified in the second mode. Either pk or pk2 alone decides acceptance,
                    // never both.
                    if (pk.Length > 0)
                    {
                        if (GB.HA(true, key, pk, MB.IA()))
                        {
                            qc = NB.StoreActivation(productId, key, pk2, pk, out message);
                        }
                        else
                        {
                            message = MB.CA(IE.CA(2047));
                        }
                    }
                    else if (GB.HA(false, key, pk2, MB.IA()))
                    {
                        qc = NB.StoreActivation(productId, key, pk2, pk, out message);
                    }
                    else
                    {
                        message = MB.CA(IE.CA(2047));
                    }
                }
                else
                {
                    message = MB.CA(IE.CA(1996));
                }
            }
            return qc;
        }

        /// <summary>
        /// Unsigned-key request: no activation key, no extras, no option, no compression.
        /// </summary>
        public static string AA(int productId, string data, out string signature)
        {
            return NB.OA(productId, data, string.Empty, string.Empty, string.Empty, string.Empty, false, false, out signature);
        }

        public static string jx(int productId, string data, bool option, out string signature)
        {
            return NB.OA(productId, data, string.Empty, string.Empty, string.Empty, string.Empty, option, false, out signature);
        }

        /// <summary>
        /// Builds the request XML and returns it encoded with MB.IA(). The signature is computed
        /// over that encoded text, not over the raw XML, so any change to the encoding step
        /// invalidates signatures. When XB.CA gives an empty machine value, an error is reported
        /// and both the result and the signature are empty.
        /// </summary>
        public static string OA(int productId, string data, string activationKey, string extra1, string extra2, string extra3, bool option, bool compress, out string signature)
        {
            signature = string.Empty;
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            xmlDocument.LoadXml(IE.CA(5172));
            UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
            string text = XB.CA(productId);
            // Without a machine value the request cannot be tied to this machine, so no partial
            // request is produced.
            if (text.Length == 0)
            {
                MB.CA(IE.CA(5239), IE.CA(5270), productId);
                return string.Empty;
            }
            System.Xml.XmlElement documentElement = xmlDocument.DocumentElement;
            // Element order is product, data, a fixed element, the optional key, the optional
            // extras, the optional option, and machine last. Optional elements appear only when
            // non-empty or true.
            System.Xml.XmlNode xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, productElement, "");
            xmlNode.InnerText = System.Convert.ToString(productId);
            documentElement.AppendChild(xmlNode);
            xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, dataElement, "");
            xmlNode.InnerText = data;
            documentElement.AppendChild(xmlNode);
            xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, IE.CA(5289), "");
            xmlNode.InnerText = IE.CA(5296);
            System.Xml.XmlNode newChild = documentElement.AppendChild(xmlNode);
            if (activationKey.Length > 0)
            {
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, IE.CA(5305), "");
                xmlNode.InnerText = activationKey;
                documentElement.AppendChild(xmlNode);
            }
            if (extra1.Length > 0)
            {
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, IE.CA(5310), "");
                // The extras are stored as UTF-16 in Base64, so arbitrary text survives inside
                // XML.
                xmlNode.InnerText = System.Convert.ToBase64String(unicodeEncoding.GetBytes(extra1));
                System.Xml.XmlNode newChild2 = documentElement.AppendChild(xmlNode);
            }
            if (extra2.Length > 0)
            {
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, IE.CA(5331), "");
                xmlNode.InnerText = System.Convert.ToBase64String(unicodeEncoding.GetBytes(extra2));
                documentElement.AppendChild(xmlNode);
            }
            if (extra3.Length > 0)
            {
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, IE.CA(5350), "");
                xmlNode.InnerText = System.Convert.ToBase64String(unicodeEncoding.GetBytes(extra3));
                System.Xml.XmlNode newChild3 = documentElement.AppendChild(xmlNode);
            }
            if (option)
            {
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, IE.CA(5361), "");
                xmlNode.InnerText = System.Convert.ToString(option);
                documentElement.AppendChild(xmlNode);
            }
            xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, machineElement, "");
            xmlNode.InnerText = text;
            System.Xml.XmlNode newChild4 = documentElement.AppendChild(xmlNode);
            string outerXml = xmlDocument.OuterXml;
            string text2 = string.Empty;
            // When compressed, the XML bytes are packed by HE under a fixed entry name before
            // encoding. Otherwise the XML string is encoded directly.
            if (compress)
            {
                HE he = new HE();
                he.CA(IE.CA(5390), unicodeEncoding.GetBytes(outerXml));
                text2 = GB.CA(he.CA().ToArray(), MB.IA());
            }
            else
            {
                text2 = GB.CA(outerXml, MB.IA());
            }
            signature = GB.TA(text2, MB.kf(productId));
            return text2;
        }

        /// <summary>
        /// Picks the best state across slots 0 to 5. The scan stops early once NA is reached. It
        /// starts from CA, and IsBetterStatus always lets a candidate replace CA, so the first
        /// non-null slot always wins. When no slot is readable, the result stays CA with MB.GO as
        /// its key.
        /// </summary>
        public static CB CA(int productId)
        {
            CB cb = new CB();
            cb.Status = AB.CA;
            cb.ActivationKey = MB.GO;
            int num = 0;
            while (cb.Status != AB.NA && num < 6)
            {
                CB cB = NB.CA(productId, num);
                if (cB != null)
                {
                    if (NB.IsBetterStatus(cb.Status, cB.Status, cb.MinutesLeft, cB.MinutesLeft))
                    {
                        cb.User = cB.User;
                        cb.Status = cB.Status;
                        // A key already set in MB.GO takes precedence over keys read from the
                        // slots.
                        if (MB.GO.Length == 0)
                        {
                            cb.ActivationKey = cB.ActivationKey;
                        }
                        cb.MinutesLeft = cB.MinutesLeft;
                        cb.ActType = cB.ActType;
                    }
                }
                num++;
            }
            return cb;
        }

        /// <summary>
        /// Returns true when the candidate should replace the current state. JA is final and is
        /// never replaced. States without a case, TA among them, are always replaced. For example,
        /// current AA with 30 minutes against candidate AA with 45 minutes gives true, while a
        /// candidate with 30 or fewer minutes gives false.
        /// </summary>
        private static bool IsBetterStatus(AB current, AB candidate, int currentMinutes, int candidateMinutes)
        {
            bool qc = false;
            if (AB.JA != current)
            {
                switch (current)
                {
                    case AB.CA:
                        qc = true;
                        break;
                    case AB.AA:
                        if ((AB.AA == candidate && candidateMinutes > currentMinutes) || AB.JA == candidate || (AB.IA == candidate && candidateMinutes > 0))
                        {
                            qc = true;
                        }
                        break;
                    case AB.OA:
                        if (AB.AA == candidate || AB.JA == candidate || AB.IA == candidate || AB.NA == candidate)
                        {
                            qc = true;
                        }
                        break;
                    case AB.IA:
                        // IA gives way to AA only when IA has no minutes left and AA still has
                        // some.
                        if ((AB.AA == candidate && currentMinutes <= 0 && candidateMinutes > 0) || AB.JA == candidate)
                        {
                            qc = true;
                        }
                        break;
                    case AB.NA:
                        if (AB.AA == candidate || AB.JA == candidate || AB.IA == candidate)
                        {
                            qc = true;
                        }
                        break;
                    default:
                        qc = true;
                        break;
                }
            }
            return qc;
        }

        /// <summary>
        /// Reads one slot (-1 is also used by callers). It returns null when the slot is missing or
        /// an exception occurs. A slot whose signature fails still yields a CB with status CA and
        /// the stored user and key values. A machine mismatch also leaves the status at CA.
        /// </summary>
        public static CB CA(int productId, int slot)
        {
            CB cb = null;
            bool flag = false;
            string text = string.Empty;
            string text2 = string.Empty;
            int num = 0;
            AB aB = AB.CA;
            PU pU = PU.CA;
            try
            {
                if (JB.CA(productId, slot, out text, out text2, out string key, out string pk, out string pk2))
                {
                    // The roles of pk and pk2 are swapped relative to the check in the reply
                    // reader: here pk2, when present, is verified in the first mode.
                    if (((pk2.Length > 0) ? GB.HA(true, key, pk2, MB.IA()) : GB.HA(false, key, pk, MB.IA())))
                    {
                        UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
                        string text3 = GB.OA(key, MB.kf(productId));
                        System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                        xmlDocument.LoadXml(text3);
                        System.Xml.XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(IE.CA(5393));
                        if (xmlNodeList.Count > 0)
                        {
                            byte[] bytes = System.Convert.FromBase64String(xmlNodeList[0].InnerText);
                            text = unicodeEncoding.GetString(bytes);
                        }
                        xmlNodeList = xmlDocument.GetElementsByTagName(machineElement);
                        if (xmlNodeList.Count > 0)
                        {
                            if (XB.CA(xmlNodeList[0].InnerText, productId))
                            {
                                xmlNodeList = xmlDocument.GetElementsByTagName(IE.CA(5305));
                                if (xmlNodeList.Count > 0)
                                {
                                    // A key inside the signed document gives IA only if MB.ke
                                    // accepts it. Otherwise the slot is treated as AA.
                                    if (MB.ke(productId, xmlNodeList[0].InnerText))
                                    {
                                        text2 = xmlNodeList[0].InnerText;
                                        aB = AB.IA;
                                    }
                                    else
                                    {
                                        aB = AB.AA;
                                    }
                                }
                                else if (text2.Length > 0 && MB.ke(productId, text2))
                                {
                                    aB = AB.IA;
                                }
                                else
                                {
                                    aB = AB.AA;
                                }
                                // The presence of this element marks a timed activation (PU.AA).
                                // Its state comes solely from GetTimedStatus and overrides the
                                // choice made above.
                                xmlNodeList = xmlDocument.GetElementsByTagName(IE.CA(5402));
                                if (xmlNodeList.Count > 0)
                                {
                                    pU = PU.AA;
                                    aB = NB.GetTimedStatus(xmlDocument, productId);
                                }
                                else if (NB.IsExpired(xmlDocument, productId, 0, out bool flag2, out num))
                                {
                                    if (!flag2)
                                    {
                                        if (AB.IA == aB)
                                        {
                                            aB = AB.JA;
                                        }
                                        else
                                        {
                                            aB = AB.OA;
                                        }
                                    }
                                    else if (AB.AA == aB)
                                    {
                                        aB = AB.OA;
                                    }
                                    else
                                    {
                                        aB = AB.NA;
                                    }
                                }
                            }
                        }
                    }
                    // Set only when the slot was read, even if verification failed, so a CB is
                    // returned. Exceptions skip this, and null is returned.
                    flag = true;
                }
                else
                {
                    aB = AB.CA;
                }
            }
            catch
            {
                aB = AB.CA;
            }
            if (flag)
            {
                cb = new CB();
                cb.ActivationKey = text2;
                cb.ActType = pU;
                cb.MinutesLeft = num;
                cb.Status = aB;
                cb.User = text;
            }
            return cb;
        }

        /// <summary>
        /// Not expired gives JA; expired, or no usable time, gives TA. The outputs of IsExpired are
        /// ignored here.
        /// </summary>
        private static AB GetTimedStatus(System.Xml.XmlDocument document, int productId)
        {
            AB aB = AB.TA;
            if (NB.IsExpired(document, productId, 0, out bool isTrial, out int minutesLeft))
            {
                aB = AB.TA;
            }
            else
            {
                aB = AB.JA;
            }
            return aB;
        }

        /// <summary>
        /// Returns true (expired) unless both dates exist, a time source is available, and minutes
        /// remain. The end date is shifted by extraDays; all callers pass 0. Example: end 10:00,
        /// trusted time 08:30, gives minutesLeft = 90 and false.
        /// </summary>
        private static bool IsExpired(System.Xml.XmlDocument document, int productId, int extraDays, out bool isTimed, out int minutesLeft)
        {
            bool flag = true;
            isTimed = false;
            minutesLeft = 0;
            System.Xml.XmlNodeList xmlNodeList = document.GetElementsByTagName(IE.CA(5427));
            if (xmlNodeList.Count > 0)
            {
                UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
                isTimed = true;
                byte[] bytes = System.Convert.FromBase64String(xmlNodeList[0].InnerText);
                // Dates are parsed with a fixed culture, so stored values read the same on any
                // user locale.
                System.DateTime dateTime = System.DateTime.Parse(unicodeEncoding.GetString(bytes), NB.CreateDateCulture());
                dateTime = dateTime.AddDays(( double)extraDays);
                xmlNodeList = document.GetElementsByTagName(IE.CA(5448));
                if (xmlNodeList.Count > 0)
                {
                    bytes = System.Convert.FromBase64String(xmlNodeList[0].InnerText);
                    System.DateTime dateTime2 = System.DateTime.Parse(unicodeEncoding.GetString(bytes), NB.CreateDateCulture());
                    bool flag2 = false;
                    // This marker lets TryGetServerTime fall back to local UTC. It also lets OB.CA
                    // end the period early.
                    xmlNodeList = document.GetElementsByTagName(IE.CA(5457));
                    if (xmlNodeList.Count > 0)
                    {
                        flag2 = true;
                    }
                    if (NB.TryGetServerTime(productId, out DateTime systime, flag2))
                    {
                        // A trusted time more than one day before the start date counts as clock
                        // tampering: minutesLeft stays 0 and the result stays expired.
                        if (systime >= dateTime2.AddDays(-1.0))
                        {
                            // The cast truncates toward zero, so 89.9 minutes becomes 89, and
                            // anything under one minute counts as expired.
                            minutesLeft = ( int)(dateTime - systime).TotalMinutes;
                            if (flag2 && minutesLeft > 0 && OB.CA(productId))
                            {
                                // When OB.CA reports true, IB.ju and OB.jl are called and
                                // minutesLeft is forced to 0, so the period is treated as expired.
                                IB.ju(productId);
                                OB.jl(productId);
                                minutesLeft = 0;
                            }
                            if (minutesLeft > 0)
                            {
                                flag = false;
                            }
                        }
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// The culture is built on each call with explicit separators and patterns, so parsing does
        /// not depend on culture defaults.
        /// </summary>
        private static CultureInfo CreateDateCulture()
        {
            return new CultureInfo(IE.CA(5482))
            {
                DateTimeFormat =
                {
                    DateSeparator = IE.CA(2444),
                    TimeSeparator = IE.CA(5493),
                    PMDesignator = IE.CA(5496),
                    AMDesignator = IE.CA(5501),
                    ShortDatePattern = IE.CA(5506),
                    LongTimePattern = IE.CA(5523)
                }
            };
        }

        /// <summary>
        /// Sends the product and machine values, encoded and signed with the product key, and
        /// returns the server's time. Network and server errors propagate to the caller.
        /// </summary>
        private static System.DateTime PingServerTime(int productId, ZalriDor.Security.com.zalridor.ServerTime.ServerTime service)
        {
            string aa = XB.CA(productId);
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            xmlDocument.LoadXml(IE.CA(5544));
            System.Xml.XmlElement documentElement = xmlDocument.DocumentElement;
            System.Xml.XmlNode xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, productElement, "");
            xmlNode.InnerText = System.Convert.ToString(productId);
            System.Xml.XmlNode newChild = documentElement.AppendChild(xmlNode);
            xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, machineElement, "");
            xmlNode.InnerText = aa;
            System.Xml.XmlNode newChild2 = documentElement.AppendChild(xmlNode);
            // A fixed prefix goes before the encoded XML, and the signature covers both the prefix
            // and the XML.
            string text = IE.CA(5623) + GB.CA(xmlDocument.OuterXml, MB.IA());
            string sHA = GB.TA(text, MB.kf(productId));
            return service.NagPingSHA(text, sHA);
        }

        /// <summary>
        /// Signed call with caller data. It returns the server's answer, or false on any exception;
        /// the error is shown only when interactive. The timeout is 10 s when interactive and 2 s
        /// otherwise, so background calls fail fast.
        /// </summary>
        public static bool CA(int productId, string data, bool interactive)
        {
            bool qc = false;
            try
            {
                ZalriDor.Security.com.zalridor.ServerTime.ServerTime serverTime = new ZalriDor.Security.com.zalridor.ServerTime.ServerTime(IB.IA(productId));
                if (serverTime == null)
                {
                    if (interactive)
                    {
                        System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(MB.CA(IE.CA(2144)), MB.CA(IE.CA(2173)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    }
                    return qc;
                }
                string aa = XB.CA(productId);
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.LoadXml(IE.CA(5640));
                System.Xml.XmlElement documentElement = xmlDocument.DocumentElement;
                System.Xml.XmlNode xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, productElement, "");
                xmlNode.InnerText = System.Convert.ToString(productId);
                documentElement.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, machineElement, "");
                xmlNode.InnerText = aa;
                System.Xml.XmlNode newChild = documentElement.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, dataElement, "");
                xmlNode.InnerText = data;
                System.Xml.XmlNode newChild2 = documentElement.AppendChild(xmlNode);
                string text = GB.CA(xmlDocument.OuterXml, MB.IA());
                string sha = GB.TA(text, MB.kf(productId));
                if (serverTime.Proxy != null)
                {
                    // Default credentials let the call pass an authenticating proxy.
                    serverTime.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                }
                if (interactive)
                {
                    serverTime.Timeout = 10000;
                }
                else
                {
                    serverTime.Timeout = 2000;
                }
                qc = serverTime.NagRunSHA(text, sha);
            }
            catch (System.Exception ex)
            {
                if (interactive)
                {
                    System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(MB.CA(IE.CA(2144)) + IE.CA(5707) + ex.Message, MB.CA(IE.CA(2173)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
            }
            return qc;
        }

        /// <summary>
        /// Tries the configured endpoint. On failure it switches the stored endpoint through IB.OA
        /// between two values and retries once. Both attempts fill the process-wide cache only on
        /// success. The wait form is closed in finally, including on the early returns.
        /// </summary>
        private static void SyncServerTime(int productId)
        {
            SD waitForm = new SD();
            waitForm.Show();
            waitForm.Update();
            string text = IB.IA(productId);
            try
            {
                ZalriDor.Security.com.zalridor.ServerTime.ServerTime serverTime = new ZalriDor.Security.com.zalridor.ServerTime.ServerTime(text);
                if (serverTime == null)
                {
                    if (!text.ToLower().Equals(IE.CA(2397)))
                    {
                        IB.OA(IE.CA(2397));
                        return;
                    }
                    IB.OA(IE.CA(3763));
                    return;
                }
                else
                {
                    if (serverTime.Proxy != null)
                    {
                        serverTime.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    }
                    serverTime.Timeout = 10000;
                    System.DateTime time = NB.PingServerTime(productId, serverTime);
                    NB.hasServerTime = true;
                    NB.cachedServerTime = time;
                }
            }
            catch
            {
                // The alternate endpoint is chosen by comparing the current one
                // case-insensitively, so repeated failures alternate between the two.
                if (!text.ToLower().Equals(IE.CA(2397)))
                {
                    IB.OA(IE.CA(2397));
                }
                else
                {
                    IB.OA(IE.CA(3763));
                }
                try
                {
                    // The endpoint is reread after the switch so the retry uses the new value.
                    text = IB.IA(productId);
                    ZalriDor.Security.com.zalridor.ServerTime.ServerTime serverTime2 = new ZalriDor.Security.com.zalridor.ServerTime.ServerTime(text);
                    if (serverTime2 != null)
                    {
                        if (serverTime2.Proxy != null)
                        {
                            serverTime2.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        }
                        serverTime2.Timeout = 10000;
                        System.DateTime date = NB.PingServerTime(productId, serverTime2);
                        NB.hasServerTime = true;
                        NB.cachedServerTime = date;
                    }
                }
                catch
                {
                }
            }
            finally
            {
                waitForm.Close();
            }
        }

        /// <summary>
        /// Time source order: cache, server, local UTC (only when allowLocalTime), then LB.CA. The
        /// first success is cached for the process. If none succeeds, a message box is shown and
        /// false is returned.
        /// </summary>
        private static bool TryGetServerTime(int productId, out System.DateTime now, bool allowLocalTime)
        {
            if (NB.hasServerTime)
            {
                now = NB.cachedServerTime;
                return true;
            }
            NB.SyncServerTime(productId);
            if (NB.hasServerTime)
            {
                now = NB.cachedServerTime;
                return true;
            }
            if (allowLocalTime)
            {
                // Local UTC is cached as if it were server time, so later calls in this process
                // skip the server.
                NB.cachedServerTime = (now = System.DateTime.UtcNow);
                NB.hasServerTime = true;
                return true;
            }
            if (LB.CA(out now))
            {
                NB.cachedServerTime = now;
                NB.hasServerTime = true;
                return true;
            }
            System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(MB.CA(IE.CA(2144)), MB.CA(IE.CA(2173)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            return false;
        }

        /// <summary>
        /// Sets MB.GO first so the slot scan prefers this key. Then it updates slot -1 when it
        /// exists, or creates it with a fixed user value and empty signatures.
        /// </summary>
        public static void CA(int productId, string activationKey)
        {
            MB.GO = activationKey;
            if (JB.CA(productId, -1, out string text, out string oa, out string key, out string pk, out string pk2))
            {
                JB.CA(productId, text, activationKey, key, pk, pk2);
                return;
            }
            bool flag = JB.CA(productId, IE.CA(5722), activationKey, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Stores an accepted key only when its decoded document names this machine and this
        /// product. The user text comes from the UTF-16 Base64 element. message stays empty when
        /// the machine element or the user element is missing.
        /// </summary>
        private static bool StoreActivation(int productId, string key, string pk2, string pk, out string message)
        {
            bool qc = false;
            message = "";
            string text = GB.OA(key, MB.kf(productId));
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            xmlDocument.LoadXml(text);
            System.Xml.XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(machineElement);
            if (xmlNodeList.Count > 0)
            {
                if (XB.CA(xmlNodeList[0].InnerText, productId))
                {
                    xmlNodeList = xmlDocument.GetElementsByTagName(productElement);
                    if (xmlNodeList.Count > 0)
                    {
                        // Int32.Parse throws on a non-numeric product value, and the exception
                        // reaches the caller.
                        if (System.Int32.Parse(xmlNodeList[0].InnerText) == productId)
                        {
                            xmlNodeList = xmlDocument.GetElementsByTagName(IE.CA(5393));
                            if (xmlNodeList.Count > 0)
                            {
                                byte[] bytes = System.Convert.FromBase64String(xmlNodeList[0].InnerText);
                                UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
                                qc = JB.CA(productId, unicodeEncoding.GetString(bytes), string.Empty, key, pk2, pk);
                                return qc;
                            }
                        }
                        else
                        {
                            message = IE.CA(5731);
                        }
                    }
                    else
                    {
                        message = IE.CA(5840);
                    }
                }
                else
                {
                    message = IE.CA(5901);
                }
            }
            return qc;
        }
    }
}
