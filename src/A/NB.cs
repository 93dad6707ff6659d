/*
 * Handles product activation: it builds encoded, signed request XML, checks signed activation
 * responses and stores them through LicenseStore, and works out the current subscription state by
 * reading and ranking numbered license slots. Request builders (OA and the wrappers AA, jx and the
 * key-bearing CA) share element names held in static fields, and StoreActivation and the slot
 * reader read the same names back from signed documents. For dated licenses, the slot reader gets
 * a reference time through TryGetServerTime. That method tries a remote time service with endpoint
 * switching, then local UTC or LB.GetNetworkTime, and caches the result in two static fields for
 * the rest of the process. MessageBoxHelper.GO is shared state as well: CA(productId,
 * activationKey) sets it, and the slot scan then keeps it as the key. Until a response has been
 * stored and reads back as verified, the scan reports IDS_REQUEST_CERTIFICATE.
 */
using ZalriDor;
using ZalriDor.Security.Client;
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
        /// True once cachedServerTime holds a value. Only SyncServerTime and TryGetServerTime set
        /// it, and no shown code resets it, so the first time obtained is reused by every later
        /// call in the process.
        /// </summary>
        private static bool hasServerTime = false;
        /// <summary>
        /// A fixed instant that is never advanced. A later call in the same process compares
        /// license dates against the moment this value was first obtained, not against the current
        /// time.
        /// </summary>
        private static System.DateTime cachedServerTime;
        /// <summary>
        /// Element names read from the string table once, when the type initializes. The request
        /// builders write them, and StoreActivation and CA(productId, slot) look up elements of the
        /// same names in signed documents, so changing a table entry affects both sides.
        /// </summary>
        private static string productElement = StringTable.Get(4758);
        private static string dataElement = StringTable.Get(5984);
        private static string machineElement = StringTable.Get(6013);
        private const int LongTimeout = 10000;

        /// <summary>
        /// Protected and empty. Every shown member is static, so an instance carries no state.
        /// </summary>
        protected NB()
        {
        }

        /// <summary>
        /// Builds a signed request that carries the stored activation key. It is allowed only when
        /// the best saved state is IDS_SUBSCRIPTION_EXPIRED, IDS_UPGRADE_NEEDED, IDS_REGISTERED or IDS_REQUEST_CERTIFICATE; any other state throws. The key comes from the
        /// slot scan below, unless MessageBoxHelper.GO is set.
        /// </summary>
        public static string CA(int productId, string data, out string signature)
        {
            string qc = string.Empty;
            signature = string.Empty;
            // This is the best state over slots 0 to 5, with its ActivationKey already chosen
            // between MessageBoxHelper.GO and the winning slot's key.
            SubscriptionStatusInfo cb = NB.CA(productId);
            if (cb.Status == SubscriptionStatus.IDS_SUBSCRIPTION_EXPIRED || cb.Status == SubscriptionStatus.IDS_UPGRADE_NEEDED || cb.Status == SubscriptionStatus.IDS_REGISTERED || cb.Status == SubscriptionStatus.IDS_REQUEST_CERTIFICATE)
            {
                // The three extra fields, option and compress are all off. The request therefore
                // carries only product, data, the fixed element, the key (when non-empty) and the
                // machine value, and OA fills signature.
                qc = NB.OA(productId, data, cb.ActivationKey, string.Empty, string.Empty, string.Empty, false, false, out signature);
                return qc;
            }
            // Reached for IDS_TRIAL, IDS_TRIAL_EXPIRED, IDS_UNLOCKED and any other value. Callers
            // must catch this exception rather than test the returned string.
            throw new System.Exception(MessageBoxHelper.CheckResString(StringTable.Get(942)));
        }

        /// <summary>
        /// Parses a server response and, when it carries a key document whose signature verifies,
        /// stores it through StoreActivation. The text is decrypted with the product key only when
        /// encrypted is true. LoadXml, Boolean.Parse and FromBase64String are not wrapped, so
        /// malformed input throws to the caller instead of producing a message. The method returns
        /// true only when StoreActivation saved the slot, and in that case message is empty.
        /// </summary>
        public static bool CA(int productId, string response, bool encrypted, out string message)
        {
            bool qc = false;
            message = string.Empty;
            string text;
            if (encrypted)
            {
                // Decryption uses GetProductKey(productId), the key OA signs with, not
                // GetSigningKey.
                text = HybridCipher.DecryptString(response, MessageBoxHelper.GetProductKey(productId));
            }
            else
            {
                text = response;
            }
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            xmlDocument.LoadXml(text);
            bool flag = false;
            // This first tag works as a switch. A missing tag, or one holding true, ends the
            // method with false and a message. Only an explicit false goes on to read the key
            // document.
            System.Xml.XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(StringTable.Get(5004));
            if (xmlNodeList.Count > 0)
            {
                // Boolean.Parse accepts only true or false text (any case, surrounding whitespace
                // allowed) and throws on anything else.
                flag = System.Boolean.Parse(xmlNodeList[0].InnerText);
                if (flag)
                {
                    xmlNodeList = xmlDocument.GetElementsByTagName(StringTable.Get(5015));
                    if (xmlNodeList.Count > 0)
                    {
                        // The message is base64 of UTF-16 little-endian bytes, the same encoding
                        // OA uses for its extra fields.
                        byte[] bytes = System.Convert.FromBase64String(xmlNodeList[0].InnerText);
                        UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
                        message = unicodeEncoding.GetString(bytes);
                    }
                    else
                    {
                        // Used when the switch is true but no message text came with it.
                        message = StringTable.Get(5032);
                    }
                }
            }
            else
            {
                flag = true;
                message = StringTable.Get(5032);
            }
            if (!flag)
            {
                xmlNodeList = xmlDocument.GetElementsByTagName(StringTable.Get(5105));
                if (xmlNodeList.Count > 0)
                {
                    string key = xmlNodeList[0].InnerText;
                    string pk = string.Empty;
                    // pk and pk2 come from two optional tags, and either may be empty.
                    xmlNodeList = xmlDocument.GetElementsByTagName(StringTable.Get(5126));
                    if (xmlNodeList.Count > 0)
                    {
                        pk = xmlNodeList[0].InnerText;
                    }
                    string pk2 = string.Empty;
                    xmlNodeList = xmlDocument.GetElementsByTagName(StringTable.Get(5153));
                    if (xmlNodeList.Count > 0)
                    {
                        pk2 = xmlNodeList[0].InnerText;
                    }
                    // Only one value is verified. A non-empty pk is checked in the true mode,
                    // otherwise pk2 is checked in the false mode. When both are present, pk2 is
                    // never checked.
                    if (pk.Length > 0)
                    {
                        if (HybridCipher.VerifyString(true, key, pk, MessageBoxHelper.GetSigningKey()))
                        {
                            // StoreActivation takes the values as key, pk2, pk and hands them to
                            // LicenseStore.Save in that order. CA(productId, slot) uses its last
                            // Load output for the true-mode check, so these two orders must stay
                            // matched.
                            qc = NB.StoreActivation(productId, key, pk2, pk, out message);
                        }
                        else
                        {
                            message = MessageBoxHelper.CheckResString(StringTable.Get(2047));
                        }
                    }
                    else if (HybridCipher.VerifyString(false, key, pk2, MessageBoxHelper.GetSigningKey()))
                    {
                        qc = NB.StoreActivation(productId, key, pk2, pk, out message);
                    }
                    else
                    {
                        message = MessageBoxHelper.CheckResString(StringTable.Get(2047));
                    }
                }
                else
                {
                    // The response held a false switch but no key document.
                    message = MessageBoxHelper.CheckResString(StringTable.Get(1996));
                }
            }
            return qc;
        }

        /// <summary>
        /// Request with no activation key, no extra fields and no option element; OA does the
        /// building and signing.
        /// </summary>
        public static string AA(int productId, string data, out string signature)
        {
            return NB.OA(productId, data, string.Empty, string.Empty, string.Empty, string.Empty, false, false, out signature);
        }

        /// <summary>
        /// Same as AA, except that the option element is added when option is true.
        /// </summary>
        public static string jx(int productId, string data, bool option, out string signature)
        {
            return NB.OA(productId, data, string.Empty, string.Empty, string.Empty, string.Empty, option, false, out signature);
        }

        /// <summary>
        /// Builds the request XML and returns it encoded with MessageBoxHelper.GetSigningKey(). The signature is computed
        /// over that encoded text, not over the raw XML, so any change to the encoding step
        /// invalidates signatures. When XB.GenerateKey gives an empty machine value, an error is reported
        /// and both the result and the signature are empty.
        /// </summary>
        public static string OA(int productId, string data, string activationKey, string extra1, string extra2, string extra3, bool option, bool compress, out string signature)
        {
            signature = string.Empty;
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            // The root comes from a table template. Elements are appended in a fixed order,
            // product first and machine value last, and the resulting text is what gets encoded
            // and signed.
            xmlDocument.LoadXml(StringTable.Get(5172));
            UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
            string text = XB.GenerateKey(productId);
            if (text.Length == 0)
            {
                MessageBoxHelper.InfoLog(StringTable.Get(5239), StringTable.Get(5270), productId);
                return string.Empty;
            }
            System.Xml.XmlElement documentElement = xmlDocument.DocumentElement;
            System.Xml.XmlNode xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, productElement, "");
            // For example, 42 becomes "42". StoreActivation parses an element of this name from
            // the returned document with Int32.Parse and requires it to equal productId.
            xmlNode.InnerText = System.Convert.ToString(productId);
            documentElement.AppendChild(xmlNode);
            xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, dataElement, "");
            // Set as InnerText, so the DOM escapes XML special characters. Unlike the extra
            // fields, data is not base64-encoded.
            xmlNode.InnerText = data;
            documentElement.AppendChild(xmlNode);
            xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, StringTable.Get(5289), "");
            xmlNode.InnerText = StringTable.Get(5296);
            // This element and its text come from the table and are added to every request,
            // whatever the arguments.
            System.Xml.XmlNode newChild = documentElement.AppendChild(xmlNode);
            // An empty key leaves the element out entirely. CA(productId, slot) uses the presence
            // of an element with this name in a signed document to choose between IDS_REGISTERED
            // and IDS_TRIAL.
            if (activationKey.Length > 0)
            {
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, StringTable.Get(5305), "");
                xmlNode.InnerText = activationKey;
                documentElement.AppendChild(xmlNode);
            }
            // Each extra field is base64 of its UTF-16 little-endian bytes. For example, "ab"
            // gives the bytes 61 00 62 00, which encode as "YQBiAA==".
            if (extra1.Length > 0)
            {
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, StringTable.Get(5310), "");
                xmlNode.InnerText = System.Convert.ToBase64String(unicodeEncoding.GetBytes(extra1));
                System.Xml.XmlNode newChild2 = documentElement.AppendChild(xmlNode);
            }
            if (extra2.Length > 0)
            {
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, StringTable.Get(5331), "");
                xmlNode.InnerText = System.Convert.ToBase64String(unicodeEncoding.GetBytes(extra2));
                documentElement.AppendChild(xmlNode);
            }
            if (extra3.Length > 0)
            {
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, StringTable.Get(5350), "");
                xmlNode.InnerText = System.Convert.ToBase64String(unicodeEncoding.GetBytes(extra3));
                System.Xml.XmlNode newChild3 = documentElement.AppendChild(xmlNode);
            }
            // Written only when true, as "True" from Convert.ToString. False is signalled by the
            // element being absent, never by "False".
            if (option)
            {
                xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, StringTable.Get(5361), "");
                xmlNode.InnerText = System.Convert.ToString(option);
                documentElement.AppendChild(xmlNode);
            }
            xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, machineElement, "");
            xmlNode.InnerText = text;
            System.Xml.XmlNode newChild4 = documentElement.AppendChild(xmlNode);
            // Captured after the last append, so every element above is part of the encoded text.
            string outerXml = xmlDocument.OuterXml;
            string text2 = string.Empty;
            // In this branch the UTF-16 bytes of the XML go to HE under a name from the table, and
            // HE's output array is what EncryptToBase64 encodes. The other branch encodes the
            // string directly. Both branches use GetSigningKey.
            if (compress)
            {
                HE he = new HE();
                he.CA(StringTable.Get(5390), unicodeEncoding.GetBytes(outerXml));
                text2 = HybridCipher.EncryptToBase64(he.CA().ToArray(), MessageBoxHelper.GetSigningKey());
            }
            else
            {
                text2 = HybridCipher.EncryptString(outerXml, MessageBoxHelper.GetSigningKey());
            }
            // The signature uses GetProductKey(productId), a different key from the encoding step,
            // so the same text gives a different signature for each product.
            signature = HybridCipher.SignStringSha1(text2, MessageBoxHelper.GetProductKey(productId));
            return text2;
        }

        /// <summary>
        /// Picks the best state across slots 0 to 5. The scan stops early once IDS_UPGRADE_NEEDED is reached. It
        /// starts from IDS_REQUEST_CERTIFICATE, and IsBetterStatus always lets a candidate replace IDS_REQUEST_CERTIFICATE, so the first
        /// non-null slot always wins. When no slot is readable, the result stays IDS_REQUEST_CERTIFICATE with MessageBoxHelper.GO as
        /// its key.
        /// </summary>
        public static SubscriptionStatusInfo CA(int productId)
        {
            // Defaults kept when no slot is readable. They are replaced by the first readable
            // slot, even one that failed verification.
            SubscriptionStatusInfo cb = new SubscriptionStatusInfo();
            cb.Status = SubscriptionStatus.IDS_REQUEST_CERTIFICATE;
            cb.ActivationKey = MessageBoxHelper.GO;
            int num = 0;
            // Scans six slots, 0 to 5. Slot -1, which CA(productId, activationKey) writes, is not
            // part of this scan.
            while (cb.Status != SubscriptionStatus.IDS_UPGRADE_NEEDED && num < 6)
            {
                SubscriptionStatusInfo cB = NB.CA(productId, num);
                if (cB != null)
                {
                    // Example: slot 0 reads IDS_REGISTERED with 0 minutes and slot 1 reads
                    // IDS_TRIAL with 20 minutes. Slot 0 replaces the defaults, then slot 1
                    // replaces IDS_REGISTERED, because the current minutes are 0 and the candidate
                    // has 20.
                    if (NB.IsBetterStatus(cb.Status, cB.Status, cb.MinutesLeft, cB.MinutesLeft))
                    {
                        // These fields are copied together, so User, Status, MinutesLeft and
                        // ActType always come from the same slot. Only the key may come from
                        // elsewhere.
                        cb.User = cB.User;
                        cb.Status = cB.Status;
                        // A key already set in MessageBoxHelper.GO takes precedence over keys read from the
                        // slots.
                        if (MessageBoxHelper.GO.Length == 0)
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
        /// Returns true when the candidate should replace the current state. IDS_UNLOCKED is final and is
        /// never replaced. States without a case, IDS_SUBSCRIPTION_EXPIRED among them, are always replaced. For example,
        /// current IDS_TRIAL with 30 minutes against candidate IDS_TRIAL with 45 minutes gives true, while a
        /// candidate with 30 or fewer minutes gives false.
        /// </summary>
        private static bool IsBetterStatus(SubscriptionStatus current, SubscriptionStatus candidate, int currentMinutes, int candidateMinutes)
        {
            bool qc = false;
            if (SubscriptionStatus.IDS_UNLOCKED != current)
            {
                switch (current)
                {
                    // This is the scan's initial state. Any candidate replaces it, including
                    // another IDS_REQUEST_CERTIFICATE, so an unverified slot's user and key still
                    // replace the defaults.
                    case SubscriptionStatus.IDS_REQUEST_CERTIFICATE:
                        qc = true;
                        break;
                    case SubscriptionStatus.IDS_TRIAL:
                        // A trial with more minutes, an unlock, or a registration with time left
                        // wins. IDS_TRIAL_EXPIRED, IDS_UPGRADE_NEEDED and IDS_SUBSCRIPTION_EXPIRED
                        // never replace a trial.
                        if ((SubscriptionStatus.IDS_TRIAL == candidate && candidateMinutes > currentMinutes) || SubscriptionStatus.IDS_UNLOCKED == candidate || (SubscriptionStatus.IDS_REGISTERED == candidate && candidateMinutes > 0))
                        {
                            qc = true;
                        }
                        break;
                    case SubscriptionStatus.IDS_TRIAL_EXPIRED:
                        // Minutes are not compared here: any trial, unlock, registration or
                        // upgrade-needed state replaces an expired trial.
                        if (SubscriptionStatus.IDS_TRIAL == candidate || SubscriptionStatus.IDS_UNLOCKED == candidate || SubscriptionStatus.IDS_REGISTERED == candidate || SubscriptionStatus.IDS_UPGRADE_NEEDED == candidate)
                        {
                            qc = true;
                        }
                        break;
                    case SubscriptionStatus.IDS_REGISTERED:
                        // IDS_REGISTERED gives way to IDS_TRIAL only when IDS_REGISTERED has no minutes left and IDS_TRIAL still has
                        // some.
                        if ((SubscriptionStatus.IDS_TRIAL == candidate && currentMinutes <= 0 && candidateMinutes > 0) || SubscriptionStatus.IDS_UNLOCKED == candidate)
                        {
                            qc = true;
                        }
                        break;
                    // In the slot scan this case is never reached, because the loop stops as soon
                    // as IDS_UPGRADE_NEEDED is the current state.
                    case SubscriptionStatus.IDS_UPGRADE_NEEDED:
                        if (SubscriptionStatus.IDS_TRIAL == candidate || SubscriptionStatus.IDS_UNLOCKED == candidate || SubscriptionStatus.IDS_REGISTERED == candidate)
                        {
                            qc = true;
                        }
                        break;
                    // Covers IDS_SUBSCRIPTION_EXPIRED and any other state without a case.
                    default:
                        qc = true;
                        break;
                }
            }
            return qc;
        }

        /// <summary>
        /// Reads one slot (-1 is also used by callers). It returns null when the slot is missing or
        /// an exception occurs. A slot whose signature fails still yields a SubscriptionStatusInfo with status IDS_REQUEST_CERTIFICATE and
        /// the stored user and key values. A machine mismatch also leaves the status at IDS_REQUEST_CERTIFICATE.
        /// </summary>
        public static SubscriptionStatusInfo CA(int productId, int slot)
        {
            SubscriptionStatusInfo cb = null;
            bool flag = false;
            string text = string.Empty;
            string text2 = string.Empty;
            int num = 0;
            // Stays IDS_REQUEST_CERTIFICATE until the signature and machine checks both pass.
            SubscriptionStatus aB = SubscriptionStatus.IDS_REQUEST_CERTIFICATE;
            // Changed only when the document has the timed element checked further down.
            PU pU = PU.CA;
            try
            {
                // text (user) and text2 (key) start as the stored values, and the signed document
                // may replace either.
                if (LicenseStore.Load(productId, slot, out text, out text2, out string key, out string pk, out string pk2))
                {
                    // A non-empty last Load output is verified in the true mode, otherwise pk is
                    // verified in the false mode. This mirrors the order in the response parser.
                    if (((pk2.Length > 0) ? HybridCipher.VerifyString(true, key, pk2, MessageBoxHelper.GetSigningKey()) : HybridCipher.VerifyString(false, key, pk, MessageBoxHelper.GetSigningKey())))
                    {
                        UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
                        string text3 = HybridCipher.DecryptString(key, MessageBoxHelper.GetProductKey(productId));
                        System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                        xmlDocument.LoadXml(text3);
                        // The user name inside the signed document, base64 of UTF-16, replaces the
                        // stored user value.
                        System.Xml.XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(StringTable.Get(5393));
                        if (xmlNodeList.Count > 0)
                        {
                            byte[] bytes = System.Convert.FromBase64String(xmlNodeList[0].InnerText);
                            text = unicodeEncoding.GetString(bytes);
                        }
                        xmlNodeList = xmlDocument.GetElementsByTagName(machineElement);
                        if (xmlNodeList.Count > 0)
                        {
                            // When the machine element is missing or XB.CheckKey rejects it, the
                            // status stays IDS_REQUEST_CERTIFICATE, but the user and key values
                            // are still returned.
                            if (XB.CheckKey(xmlNodeList[0].InnerText, productId))
                            {
                                xmlNodeList = xmlDocument.GetElementsByTagName(StringTable.Get(5305));
                                if (xmlNodeList.Count > 0)
                                {
                                    // A key inside the signed document gives IDS_REGISTERED only if ValidateKeyCode
                                    // accepts it. Otherwise the slot is treated as IDS_TRIAL.
                                    if (MessageBoxHelper.ValidateKeyCode(productId, xmlNodeList[0].InnerText))
                                    {
                                        text2 = xmlNodeList[0].InnerText;
                                        aB = SubscriptionStatus.IDS_REGISTERED;
                                    }
                                    else
                                    {
                                        aB = SubscriptionStatus.IDS_TRIAL;
                                    }
                                }
                                else if (text2.Length > 0 && MessageBoxHelper.ValidateKeyCode(productId, text2))
                                {
                                    // Without a key element in the document, the stored key
                                    // decides. StoreActivation stores an empty key, so a slot it
                                    // wrote can become IDS_REGISTERED only through a key element
                                    // in its document.
                                    aB = SubscriptionStatus.IDS_REGISTERED;
                                }
                                else
                                {
                                    aB = SubscriptionStatus.IDS_TRIAL;
                                }
                                // When this element exists, GetTimedStatus alone decides the
                                // status, discarding the IDS_REGISTERED or IDS_TRIAL chosen above.
                                // MinutesLeft stays 0 on this path because num is never set.
                                xmlNodeList = xmlDocument.GetElementsByTagName(StringTable.Get(5402));
                                if (xmlNodeList.Count > 0)
                                {
                                    pU = PU.AA;
                                    aB = NB.GetTimedStatus(xmlDocument, productId);
                                }
                                else if (NB.IsExpired(xmlDocument, productId, 0, out bool flag2, out num))
                                {
                                    // IsExpired also returns true when the document has no date at
                                    // all, and flag2 tells that case apart. Undated,
                                    // IDS_REGISTERED becomes the permanent IDS_UNLOCKED and a
                                    // trial becomes IDS_TRIAL_EXPIRED.
                                    if (!flag2)
                                    {
                                        if (SubscriptionStatus.IDS_REGISTERED == aB)
                                        {
                                            aB = SubscriptionStatus.IDS_UNLOCKED;
                                        }
                                        else
                                        {
                                            aB = SubscriptionStatus.IDS_TRIAL_EXPIRED;
                                        }
                                    }
                                    else if (SubscriptionStatus.IDS_TRIAL == aB)
                                    {
                                        // The document is dated and expired, or no time could be
                                        // obtained. A trial ends, and a registration becomes
                                        // IDS_UPGRADE_NEEDED, which stops the slot scan. When not
                                        // expired, the status stays and num holds the minutes
                                        // left; for example, an end date two days ahead gives
                                        // 2880.
                                        aB = SubscriptionStatus.IDS_TRIAL_EXPIRED;
                                    }
                                    else
                                    {
                                        aB = SubscriptionStatus.IDS_UPGRADE_NEEDED;
                                    }
                                }
                            }
                        }
                    }
                    // Set only when the slot was read, even if verification failed, so a SubscriptionStatusInfo is
                    // returned. Exceptions skip this, and null is returned.
                    flag = true;
                }
                else
                {
                    aB = SubscriptionStatus.IDS_REQUEST_CERTIFICATE;
                }
            }
            catch
            {
                // Bad base64, XML or date text, or an exception from any call above, lands here.
                // flag is still false, so null is returned.
                aB = SubscriptionStatus.IDS_REQUEST_CERTIFICATE;
            }
            if (flag)
            {
                cb = new SubscriptionStatusInfo();
                cb.ActivationKey = text2;
                cb.ActType = pU;
                cb.MinutesLeft = num;
                cb.Status = aB;
                cb.User = text;
            }
            return cb;
        }

        /// <summary>
        /// Not expired gives IDS_UNLOCKED; expired, or no usable time, gives IDS_SUBSCRIPTION_EXPIRED. The outputs of IsExpired are
        /// ignored here.
        /// </summary>
        private static SubscriptionStatus GetTimedStatus(System.Xml.XmlDocument document, int productId)
        {
            SubscriptionStatus aB = SubscriptionStatus.IDS_SUBSCRIPTION_EXPIRED;
            // A timed document without a date, or a failed time lookup, also gives
            // IDS_SUBSCRIPTION_EXPIRED here, and the lookup failure shows the message box from
            // TryGetServerTime.
            if (NB.IsExpired(document, productId, 0, out bool isTrial, out int minutesLeft))
            {
                aB = SubscriptionStatus.IDS_SUBSCRIPTION_EXPIRED;
            }
            else
            {
                aB = SubscriptionStatus.IDS_UNLOCKED;
            }
            return aB;
        }

        /// <summary>
        /// Returns true unless a dated document yields a positive number of minutes. isTimed is
        /// true exactly when the first date element exists. Both dates are base64 UTF-16 text
        /// parsed with CreateDateCulture, and the end date is shifted by extraDays, which is 0 in
        /// every shown call. The result is also true when the second date is missing, the time
        /// lookup fails, or the reference time is more than a day before the second date.
        /// </summary>
        private static bool IsExpired(System.Xml.XmlDocument document, int productId, int extraDays, out bool isTimed, out int minutesLeft)
        {
            bool flag = true;
            isTimed = false;
            minutesLeft = 0;
            System.Xml.XmlNodeList xmlNodeList = document.GetElementsByTagName(StringTable.Get(5427));
            if (xmlNodeList.Count > 0)
            {
                UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
                isTimed = true;
                byte[] bytes = System.Convert.FromBase64String(xmlNodeList[0].InnerText);
                System.DateTime dateTime = System.DateTime.Parse(unicodeEncoding.GetString(bytes), NB.CreateDateCulture());
                dateTime = dateTime.AddDays(( double)extraDays);
                xmlNodeList = document.GetElementsByTagName(StringTable.Get(5448));
                if (xmlNodeList.Count > 0)
                {
                    bytes = System.Convert.FromBase64String(xmlNodeList[0].InnerText);
                    System.DateTime dateTime2 = System.DateTime.Parse(unicodeEncoding.GetString(bytes), NB.CreateDateCulture());
                    bool flag2 = false;
                    // This marker lets TryGetServerTime fall back to local UTC. It also lets RollbackCheck.IsClockRolledBack
                    // end the period early.
                    xmlNodeList = document.GetElementsByTagName(StringTable.Get(5457));
                    if (xmlNodeList.Count > 0)
                    {
                        flag2 = true;
                    }
                    if (NB.TryGetServerTime(productId, out DateTime systime, flag2))
                    {
                        // Example: with the second date at noon on day 10, any reference time from
                        // noon on day 9 onward passes this check.
                        if (systime >= dateTime2.AddDays(-1.0))
                        {
                            // The cast truncates toward zero: 90 minutes 40 seconds gives 90, and
                            // 30 seconds gives 0, which counts as expired. The value reaches the
                            // out parameter even when expired, so CA(productId, slot) can record
                            // zero or negative minutes.
                            minutesLeft = ( int)(dateTime - systime).TotalMinutes;
                            if (flag2 && minutesLeft > 0 && RollbackCheck.IsClockRolledBack(productId))
                            {
                                // When RollbackCheck.IsClockRolledBack reports true, MessageBoxHelper.ResetLicense and RollbackCheck.DeleteDate are called and
                                // minutesLeft is forced to 0, so the period is treated as expired.
                                MessageBoxHelper.ResetLicense(productId);
                                RollbackCheck.DeleteDate(productId);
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
        /// Builds a new culture on each call from a table name and overrides its separators,
        /// designators and patterns. Dates in signed documents are then parsed with these settings
        /// instead of the thread's current culture.
        /// </summary>
        private static CultureInfo CreateDateCulture()
        {
            return new CultureInfo(StringTable.Get(5482))
            {
                DateTimeFormat =
                {
                    DateSeparator = StringTable.Get(2444),
                    TimeSeparator = StringTable.Get(5493),
                    PMDesignator = StringTable.Get(5496),
                    AMDesignator = StringTable.Get(5501),
                    ShortDatePattern = StringTable.Get(5506),
                    LongTimePattern = StringTable.Get(5523)
                }
            };
        }

        /// <summary>
        /// Sends a small document holding product and machine value, encoded with the signing key,
        /// and returns the time from NagPingSHA. Exceptions are not caught here; SyncServerTime
        /// handles them.
        /// </summary>
        private static System.DateTime PingServerTime(int productId, ZalriDor.Security.com.zalridor.ServerTime.ServerTime service)
        {
            string aa = XB.GenerateKey(productId);
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            xmlDocument.LoadXml(StringTable.Get(5544));
            System.Xml.XmlElement documentElement = xmlDocument.DocumentElement;
            System.Xml.XmlNode xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, productElement, "");
            xmlNode.InnerText = System.Convert.ToString(productId);
            System.Xml.XmlNode newChild = documentElement.AppendChild(xmlNode);
            xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, machineElement, "");
            xmlNode.InnerText = aa;
            System.Xml.XmlNode newChild2 = documentElement.AppendChild(xmlNode);
            // The table prefix is added before signing, so the signature covers the prefix as well
            // as the encoded XML.
            string text = StringTable.Get(5623) + HybridCipher.EncryptString(xmlDocument.OuterXml, MessageBoxHelper.GetSigningKey());
            string sHA = HybridCipher.SignStringSha1(text, MessageBoxHelper.GetProductKey(productId));
            return service.NagPingSHA(text, sHA);
        }

        /// <summary>
        /// Sends product, machine value and data, in that order, to NagRunSHA and returns its
        /// result. Any exception gives false. Only in interactive mode is a message box shown, with
        /// the exception message appended after a table separator.
        /// </summary>
        public static bool CA(int productId, string data, bool interactive)
        {
            bool qc = false;
            try
            {
                ZalriDor.Security.com.zalridor.ServerTime.ServerTime serverTime = new ZalriDor.Security.com.zalridor.ServerTime.ServerTime(UrlHelper.GetServiceUrl(productId));
                if (serverTime == null)
                {
                    if (interactive)
                    {
                        System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(2144)), MessageBoxHelper.CheckResString(StringTable.Get(2173)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    }
                    return qc;
                }
                string aa = XB.GenerateKey(productId);
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.LoadXml(StringTable.Get(5640));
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
                string text = HybridCipher.EncryptString(xmlDocument.OuterXml, MessageBoxHelper.GetSigningKey());
                string sha = HybridCipher.SignStringSha1(text, MessageBoxHelper.GetProductKey(productId));
                // A configured proxy is given the process's default credentials before the call.
                if (serverTime.Proxy != null)
                {
                    serverTime.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                }
                // The timeout is 10000 when interactive and 2000 otherwise, so background calls
                // give up sooner.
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
                    System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(2144)) + StringTable.Get(5707) + ex.Message, MessageBoxHelper.CheckResString(StringTable.Get(2173)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
            }
            return qc;
        }

        /// <summary>
        /// Tries the configured endpoint. On failure it switches the stored endpoint through UrlHelper.SetPackageLocation
        /// between two values and retries once. Both attempts fill the process-wide cache only on
        /// success. The wait form is closed in finally, including on the early returns.
        /// </summary>
        private static void SyncServerTime(int productId)
        {
            // The form is shown and Update forces it to paint before the blocking service calls,
            // which run on the caller's thread.
            ZalriDor.Security.DlgConnect waitForm = new ZalriDor.Security.DlgConnect();
            waitForm.Show();
            waitForm.Update();
            string text = UrlHelper.GetServiceUrl(productId);
            try
            {
                ZalriDor.Security.com.zalridor.ServerTime.ServerTime serverTime = new ZalriDor.Security.com.zalridor.ServerTime.ServerTime(text);
                if (serverTime == null)
                {
                    // Switching rule: if the current endpoint equals the first table value, the
                    // second is stored; any other endpoint is replaced by the first. Repeated
                    // failures therefore alternate between the two values.
                    if (!text.ToLower().Equals(StringTable.Get(2397)))
                    {
                        UrlHelper.SetPackageLocation(StringTable.Get(2397));
                        return;
                    }
                    UrlHelper.SetPackageLocation(StringTable.Get(3763));
                    return;
                }
                else
                {
                    if (serverTime.Proxy != null)
                    {
                        serverTime.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    }
                    serverTime.Timeout = 10000;
                    // The cache is set only after PingServerTime returns, so any exception skips
                    // both assignments.
                    System.DateTime time = NB.PingServerTime(productId, serverTime);
                    NB.hasServerTime = true;
                    NB.cachedServerTime = time;
                }
            }
            catch
            {
                // The switched endpoint stays stored for later calls, even if the retry below also
                // fails.
                if (!text.ToLower().Equals(StringTable.Get(2397)))
                {
                    UrlHelper.SetPackageLocation(StringTable.Get(2397));
                }
                else
                {
                    UrlHelper.SetPackageLocation(StringTable.Get(3763));
                }
                try
                {
                    // The endpoint is read again, after SetPackageLocation has run.
                    text = UrlHelper.GetServiceUrl(productId);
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
                // Runs on every path, including the two early returns and a failed retry.
                waitForm.Close();
            }
        }

        /// <summary>
        /// Time source order: cache, server, local UTC (only when allowLocalTime), then LB.GetNetworkTime. The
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
            // A call finding no cached value runs SyncServerTime again, showing the wait form and
            // trying the network each time until one call succeeds.
            NB.SyncServerTime(productId);
            if (NB.hasServerTime)
            {
                now = NB.cachedServerTime;
                return true;
            }
            // Local UTC is cached like any other source, so later calls that pass false also
            // receive this value.
            if (allowLocalTime)
            {
                NB.cachedServerTime = (now = System.DateTime.UtcNow);
                NB.hasServerTime = true;
                return true;
            }
            // The network time source is tried only when local time is not allowed.
            if (LB.GetNetworkTime(out now))
            {
                NB.cachedServerTime = now;
                NB.hasServerTime = true;
                return true;
            }
            // The dialog is shown even for callers that are not interactive. When false is
            // returned, the caller must ignore now; IsExpired does.
            System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(2144)), MessageBoxHelper.CheckResString(StringTable.Get(2173)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            return false;
        }

        /// <summary>
        /// Sets MessageBoxHelper.GO first so the slot scan prefers this key. Then it updates slot -1 when it
        /// exists, or creates it with a fixed user value and empty signatures.
        /// </summary>
        public static void CA(int productId, string activationKey)
        {
            // Set before either save and kept in memory even if saving fails, because both Save
            // results are ignored.
            MessageBoxHelper.GO = activationKey;
            // An existing slot -1 keeps its user, its signed key document and both signature
            // values; only the activation key is replaced.
            if (LicenseStore.Load(productId, -1, out string text, out string oa, out string key, out string pk, out string pk2))
            {
                LicenseStore.Save(productId, text, activationKey, key, pk, pk2);
                return;
            }
            // A new slot -1 gets a fixed user value from the table and empty values for the key
            // document and both signatures.
            bool flag = LicenseStore.Save(productId, StringTable.Get(5722), activationKey, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Decrypts the key document with the product key and saves it only if XB.CheckKey accepts
        /// its machine value, the product element parses to productId, and a user element exists.
        /// The saved activation key is empty, and the user is decoded from base64 UTF-16. A missing
        /// machine or user element gives false with an empty message. Int32.Parse throws on
        /// non-numeric product text.
        /// </summary>
        private static bool StoreActivation(int productId, string key, string pk2, string pk, out string message)
        {
            bool qc = false;
            message = "";
            string text = HybridCipher.DecryptString(key, MessageBoxHelper.GetProductKey(productId));
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            xmlDocument.LoadXml(text);
            System.Xml.XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(machineElement);
            if (xmlNodeList.Count > 0)
            {
                if (XB.CheckKey(xmlNodeList[0].InnerText, productId))
                {
                    xmlNodeList = xmlDocument.GetElementsByTagName(productElement);
                    if (xmlNodeList.Count > 0)
                    {
                        // For example, a document naming product 7 is refused when productId is
                        // 42, and the mismatch message is set.
                        if (System.Int32.Parse(xmlNodeList[0].InnerText) == productId)
                        {
                            xmlNodeList = xmlDocument.GetElementsByTagName(StringTable.Get(5393));
                            if (xmlNodeList.Count > 0)
                            {
                                byte[] bytes = System.Convert.FromBase64String(xmlNodeList[0].InnerText);
                                UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
                                // Save takes no slot argument, so this method does not choose a
                                // slot. The key document and both signatures are stored exactly as
                                // received.
                                qc = LicenseStore.Save(productId, unicodeEncoding.GetString(bytes), string.Empty, key, pk2, pk);
                                return qc;
                            }
                        }
                        else
                        {
                            message = StringTable.Get(5731);
                        }
                    }
                    else
                    {
                        message = StringTable.Get(5840);
                    }
                }
                else
                {
                    message = StringTable.Get(5901);
                }
            }
            return qc;
        }
    }
}
