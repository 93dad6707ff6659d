/*
 * Persists a small license record as an XML file and reads it back from several per-user,
 * machine-wide and program folders. Save fills an XML template with an optional Base64 name, an
 * optional code and three values, then writes it to the first of four folders that accepts it.
 * Load reads from one chosen location, or from the first location that holds the file. It accepts
 * plain XML or text encrypted by HybridCipher with the product's key, and returns the first
 * element of each kind. A file found in the common program files folder or the executable's folder
 * is moved to a data folder when read. Delete removes the file from all six places.
 */
using ZalriDor;

namespace A
{
    public class LicenseStore
    {
        private const string CompanyName = "ZalriDor";

        /// <summary>
        /// Matches the six location indices 0 to 5 that ReadFromLocation accepts.
        /// </summary>
        public const int LocationCount = 6;

        public static bool Save(int productId, string name, string code, string firstValue, string secondValue, string thirdValue)
        {
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            // The root comes from a fixed XML template. New elements are appended to its document
            // element in this order: name, code, then the three values.
            xmlDocument.LoadXml(StringTable.Get(6032));
            System.Xml.XmlElement documentElement = xmlDocument.DocumentElement;
            // An empty name or code is left out of the file, so Load returns an empty string for
            // it. A null name or code throws here because Length is read.
            if (name.Length > 0)
            {
                System.Xml.XmlNode xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, StringTable.Get(5393), "");
                System.Text.UnicodeEncoding unicodeEncoding = new System.Text.UnicodeEncoding();
                // The name is stored as Base64 of its UTF-16 bytes, so any characters survive the
                // XML; Load reverses this encoding.
                xmlNode.InnerText = System.Convert.ToBase64String(unicodeEncoding.GetBytes(name));
                System.Xml.XmlNode newChild = documentElement.AppendChild(xmlNode);
            }
            if (code.Length > 0)
            {
                System.Xml.XmlNode xmlNode = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, StringTable.Get(5305), "");
                xmlNode.InnerText = code;
                System.Xml.XmlNode newChild2 = documentElement.AppendChild(xmlNode);
            }
            // The three values are always written, even when empty.
            System.Xml.XmlNode xmlNode2 = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, StringTable.Get(5105), "");
            xmlNode2.InnerText = firstValue;
            System.Xml.XmlNode newChild3 = documentElement.AppendChild(xmlNode2);
            System.Xml.XmlNode xmlNode3 = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, StringTable.Get(5153), "");
            xmlNode3.InnerText = secondValue;
            _ = documentElement.AppendChild(xmlNode3);
            System.Xml.XmlNode xmlNode4 = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, StringTable.Get(5126), "");
            xmlNode4.InnerText = thirdValue;
            System.Xml.XmlNode newChild4 = documentElement.AppendChild(xmlNode4);
            string fileName = FileName(productId);
            // Returns false only if every folder tried by WriteToAnyLocation fails.
            return LicenseStore.WriteToAnyLocation(productId, fileName, xmlDocument.OuterXml);
        }

        public static bool Load(int productId, int location, out string name, out string code, out string firstValue, out string secondValue, out string thirdValue)
        {
            name = string.Empty;
            firstValue = string.Empty;
            secondValue = string.Empty;
            thirdValue = string.Empty;
            code = string.Empty;
            bool result;
            string fileName = FileName(productId);
            // An empty string means no readable file was found at the requested location.
            string text = LicenseStore.ReadFromLocation(productId, fileName, location);
            if (text.Length <= 0)
            {
                result = false;
            }
            else
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                // With no resolver, external resources referenced by the file are not fetched
                // during parsing.
                xmlDocument.XmlResolver = null;
                try
                {
                    xmlDocument.LoadXml(text);
                }
                catch
                {
                    // Content that is not valid XML is treated as Base64 text from
                    // HybridCipher.EncryptString. It is decrypted with the key string from
                    // MessageBoxHelper.GetProductKey for this product and parsed again. If that
                    // also fails, the exception reaches the caller.
                    text = HybridCipher.DecryptString(text, MessageBoxHelper.GetProductKey(productId));
                    xmlDocument.LoadXml(text);
                }
                // The search covers the whole document; only the first match of each name is used,
                // and a missing element leaves its empty default.
                System.Xml.XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName(StringTable.Get(5153));
                if (elementsByTagName.Count > 0)
                {
                    secondValue = elementsByTagName[0].InnerText;
                }
                elementsByTagName = xmlDocument.GetElementsByTagName(StringTable.Get(5126));
                if (elementsByTagName.Count > 0)
                {
                    thirdValue = elementsByTagName[0].InnerText;
                }
                elementsByTagName = xmlDocument.GetElementsByTagName(StringTable.Get(5105));
                if (elementsByTagName.Count > 0)
                {
                    firstValue = elementsByTagName[0].InnerText;
                }
                elementsByTagName = xmlDocument.GetElementsByTagName(StringTable.Get(5393));
                if (elementsByTagName.Count > 0)
                {
                    byte[] bytes = System.Convert.FromBase64String(elementsByTagName[0].InnerText);
                    System.Text.UnicodeEncoding unicodeEncoding = new System.Text.UnicodeEncoding();
                    name = unicodeEncoding.GetString(bytes);
                }
                elementsByTagName = xmlDocument.GetElementsByTagName(StringTable.Get(5305));
                if (elementsByTagName.Count > 0)
                {
                    code = elementsByTagName[0].InnerText;
                }
                // True only means a file was read and parsed; every field may still be empty.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Tries the executable's folder and then five special folders. Each attempt swallows its
        /// own errors so the rest still run, and nothing reports whether any file existed.
        /// </summary>
        public static void Delete(int productId)
        {
            string fileName = FileName(productId);
            try
            {
                // The executable's folder is used directly, without the fixed subfolder the
                // special folders use.
                string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), fileName);
                System.IO.File.Delete(path);
            }
            catch
            {
            }
            try
            {
                string text = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.CommonProgramFiles, fileName, false);
                if (text.Length > 0)
                {
                    System.IO.File.Delete(text);
                }
            }
            catch
            {
            }
            try
            {
                string text2 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.CommonApplicationData, fileName, false);
                if (text2.Length > 0)
                {
                    System.IO.File.Delete(text2);
                }
            }
            catch
            {
            }
            try
            {
                string text3 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.LocalApplicationData, fileName, false);
                if (text3.Length > 0)
                {
                    System.IO.File.Delete(text3);
                }
            }
            catch
            {
            }
            try
            {
                string text4 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.ApplicationData, fileName, false);
                if (text4.Length > 0)
                {
                    System.IO.File.Delete(text4);
                }
            }
            catch
            {
            }
            try
            {
                string text5 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.Personal, fileName, false);
                if (text5.Length > 0)
                {
                    System.IO.File.Delete(text5);
                }
            }
            catch
            {
            }
        }

        private static string FileName(int productId)
        {
            // The product id sits between two fixed parts, so each product has its own file name
            // in every location.
            return StringTable.Get(6196) + productId + StringTable.Get(4666);
        }

        /// <summary>
        /// File.Create replaces any existing file, and the content is written as UTF-8, which
        /// ReadFromLocation decodes the same way. If creating or writing throws, the message is
        /// logged and false is returned. The finally block closes the stream in both cases.
        /// </summary>
        private static bool WriteFile(int productId, string path, string content)
        {
            bool result = false;
            System.IO.FileStream fileStream = null;
            try
            {
                fileStream = System.IO.File.Create(path);
                if (fileStream != null)
                {
                    byte[] bytes = new System.Text.UTF8Encoding().GetBytes(content);
                    fileStream.Write(bytes, 0, bytes.Length);
                    result = true;
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxHelper.InfoLog(StringTable.Get(6245), ex.Message, productId);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Flush();
                    fileStream.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the file path inside a fixed subfolder of the given special folder. With create
        /// false, a missing subfolder yields an empty string, which callers treat as absent. With
        /// create true, the subfolder is created first, and that step may throw.
        /// </summary>
        private static string GetFolderFilePath(System.Environment.SpecialFolder folder, string fileName, bool create)
        {
            string folderPath = System.Environment.GetFolderPath(folder);
            string path = System.IO.Path.Combine(folderPath, StringTable.Get(3736));
            if (!System.IO.Directory.Exists(path))
            {
                if (!create)
                {
                    return string.Empty;
                }
                System.IO.DirectoryInfo directoryInfo = System.IO.Directory.CreateDirectory(path);
            }
            return System.IO.Path.Combine(path, fileName);
        }

        /// <summary>
        /// Tries CommonApplicationData, ApplicationData, LocalApplicationData and Personal in that
        /// order and stops at the first successful write. Each failure is logged under its own
        /// message before the next folder is tried.
        /// </summary>
        private static bool WriteToAnyLocation(int productId, string fileName, string content)
        {
            bool flag = false;
            try
            {
                string text = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.CommonApplicationData, fileName, true);
                if (text.Length > 0)
                {
                    flag = LicenseStore.WriteFile(productId, text, content);
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxHelper.InfoLog(StringTable.Get(6276), ex.Message, productId);
            }
            // Each later folder is tried only while no earlier write has succeeded.
            if (!flag)
            {
                try
                {
                    string text2 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.ApplicationData, fileName, true);
                    if (text2.Length > 0)
                    {
                        flag = LicenseStore.WriteFile(productId, text2, content);
                    }
                }
                catch (System.Exception ex2)
                {
                    MessageBoxHelper.InfoLog(StringTable.Get(6355), ex2.Message, productId);
                }
            }
            if (!flag)
            {
                try
                {
                    string text3 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.LocalApplicationData, fileName, true);
                    if (text3.Length > 0)
                    {
                        flag = LicenseStore.WriteFile(productId, text3, content);
                    }
                }
                catch (System.Exception ex3)
                {
                    MessageBoxHelper.InfoLog(StringTable.Get(6430), ex3.Message, productId);
                }
            }
            if (!flag)
            {
                try
                {
                    string text4 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.Personal, fileName, true);
                    if (text4.Length > 0)
                    {
                        flag = LicenseStore.WriteFile(productId, text4, content);
                    }
                }
                catch (System.Exception ex4)
                {
                    MessageBoxHelper.InfoLog(StringTable.Get(6531), ex4.Message, productId);
                }
            }
            return flag;
        }

        /// <summary>
        /// location selects one place: 0 Personal, 1 ApplicationData, 2 LocalApplicationData, 3
        /// CommonApplicationData, 4 CommonProgramFiles, 5 the executable's folder. A value of -1
        /// searches them in that order and stops at the first hit. Any other value finds nothing
        /// and returns an empty string.
        /// </summary>
        private static string ReadFromLocation(int productId, string fileName, int location)
        {
            string text = string.Empty;
            // flag2 records that a readable file was found, with its path in text2. flag records
            // that it came from CommonProgramFiles or the executable's folder, neither of which
            // Save writes to.
            bool flag = false;
            bool flag2 = false;
            string text2 = string.Empty;
            System.IO.FileStream fileStream = null;
            // Under -1, Personal is checked first, so a copy there wins over copies in folders
            // that Save tries earlier.
            if (!flag2 && (location == 0 || -1 == location))
            {
                try
                {
                    text2 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.Personal, fileName, false);
                    if (text2.Length > 0 && System.IO.File.Exists(text2))
                    {
                        // Opening and closing the file confirms it can be read. If it cannot, the
                        // exception is swallowed and, when searching all locations, the next one
                        // is tried.
                        fileStream = System.IO.File.Open(text2, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        fileStream.Close();
                        flag2 = true;
                    }
                }
                catch
                {
                }
            }
            if (!flag2 && (1 == location || -1 == location))
            {
                try
                {
                    text2 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.ApplicationData, fileName, false);
                    if (text2.Length > 0 && System.IO.File.Exists(text2))
                    {
                        fileStream = System.IO.File.Open(text2, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        fileStream.Close();
                        flag2 = true;
                    }
                }
                catch
                {
                }
            }
            if (!flag2 && (2 == location || -1 == location))
            {
                try
                {
                    text2 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.LocalApplicationData, fileName, false);
                    if (text2.Length > 0 && System.IO.File.Exists(text2))
                    {
                        fileStream = System.IO.File.Open(text2, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        fileStream.Close();
                        flag2 = true;
                    }
                }
                catch
                {
                }
            }
            if (!flag2 && (3 == location || -1 == location))
            {
                try
                {
                    text2 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.CommonApplicationData, fileName, false);
                    if (text2.Length > 0 && System.IO.File.Exists(text2))
                    {
                        fileStream = System.IO.File.Open(text2, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        fileStream.Close();
                        flag2 = true;
                    }
                }
                catch
                {
                }
            }
            if (!flag2 && (4 == location || -1 == location))
            {
                try
                {
                    text2 = LicenseStore.GetFolderFilePath(System.Environment.SpecialFolder.CommonProgramFiles, fileName, false);
                    if (text2.Length > 0 && System.IO.File.Exists(text2))
                    {
                        fileStream = System.IO.File.Open(text2, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        fileStream.Close();
                        flag2 = true;
                        flag = true;
                    }
                }
                catch
                {
                }
            }
            if (!flag2 && (5 == location || -1 == location))
            {
                // The executable's folder is not a special folder, so its path is built from the
                // main module's file name.
                string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), fileName);
                try
                {
                    if (System.IO.File.Exists(path))
                    {
                        fileStream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        fileStream.Close();
                        flag2 = true;
                        flag = true;
                        text2 = path;
                    }
                }
                catch
                {
                }
            }
            if (flag2)
            {
                fileStream = null;
                try
                {
                    fileStream = System.IO.File.Open(text2, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    if (fileStream != null)
                    {
                        // The buffer is sized to the file length, and the bytes are decoded as
                        // UTF-8, matching WriteFile.
                        byte[] array = new byte[fileStream.Length];
                        fileStream.Read(array, 0, (int)fileStream.Length);
                        text = new System.Text.UTF8Encoding().GetString(array);
                        fileStream.Close();
                    }
                }
                catch (System.Exception ex)
                {
                    // On a read error the message is logged and text stays empty, which Load
                    // treats as no file.
                    MessageBoxHelper.InfoLog(StringTable.Get(6614), ex.Message, productId);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                }
                // A file from CommonProgramFiles or the executable's folder is rewritten through
                // WriteToAnyLocation. The old copy is deleted only if that write succeeded, so
                // later reads find it in a data folder.
                if (flag)
                {
                    try
                    {
                        if (LicenseStore.WriteToAnyLocation(productId, fileName, text))
                        {
                            System.IO.File.Delete(text2);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Returns true only when all of these hold: the file exists, its embedded code-signing
        /// certificate can be read, the issuer text after a fixed marker starts with one of four
        /// accepted prefixes, and the subject text after the same marker starts with the name used
        /// for the storage subfolder.
        /// </summary>
        public static bool IsSignedByPublisher(string filePath)
        {
            bool result = false;
            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        System.Security.Cryptography.X509Certificates.X509Certificate x509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(filePath);
                        if (x509Certificate.GetHashCode() != 0)
                        {
                            string issuer = x509Certificate.Issuer;
                            string marker = StringTable.Get(6645);
                            // IndexOf returns -1 when the marker is absent, which leaves result
                            // false. The compared text starts just past the marker.
                            int num = issuer.IndexOf(marker);
                            if (num != -1)
                            {
                                string text = issuer.Substring(num + marker.Length);
                                result = text.StartsWith(StringTable.Get(6652)) || text.StartsWith(StringTable.Get(6669)) || text.StartsWith(StringTable.Get(6686)) || text.StartsWith(StringTable.Get(6703));
                            }
                            if (result)
                            {
                                string subject = x509Certificate.Subject;
                                int num2 = subject.IndexOf(marker);
                                result = ((num2 != -1) ? subject.Substring(num2 + marker.Length).StartsWith(StringTable.Get(3736)) : false);
                            }
                        }
                    }
                    catch
                    {
                        // Any error reading the certificate, including a file with no signature,
                        // yields false.
                        result = false;
                    }
                }
            }
            catch
            {
            }
            return result;
        }
    }
}
