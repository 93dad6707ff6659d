/*
 * Builds a machine key from four machine values and checks supplied keys against it. GenerateKey
 * collects each value through its own method, and most of those methods retry with WMI or registry
 * fallbacks. Each non-empty value scores its partWeights entry, and GenerateKey throws if the
 * total is below 20. Otherwise the values are joined with configured separators, encoded as UTF-16
 * and then Base64, and cached in static fields. CheckKey decodes a supplied key and the local key,
 * splits both on tabs, and scores the matching parts against the same threshold of 20.
 */
using ZalriDor;
using System;
using Microsoft.Win32;
using System.Text;
using System.Net.NetworkInformation;
using System.Management;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;


namespace A
{
    public class XB
    {
        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_WOW64_64KEY = 0x0100;
        /// <summary>
        /// 131097 is 0x20019, the standard KEY_READ access mask. It is combined with
        /// KEY_WOW64_64KEY in GetRegNative.
        /// </summary>
        private const int KEY_READ = 131097;

        /// <summary>
        /// Predefined HKEY_LOCAL_MACHINE handle value 0x80000002. It is passed as a raw handle to
        /// RegOpenKeyEx.
        /// </summary>
        private static long hkeyLocalMachine = 2147483650;
        /// <summary>
        /// Holds the Base64 key once keyGenerated is set. Both fields are static, so the first
        /// successful GenerateKey call fixes the key for the process and ignores later context
        /// arguments.
        /// </summary>
        private static String cachedKey;
        /// <summary>
        /// Registry path read by both GetRegNew and GetRegNative.
        /// </summary>
        private static String regKeyPath = StringTable.Get(7795);
        /// <summary>
        /// Prefix of the exception message thrown when too few parts are found.
        /// </summary>
        private static String keyErrorMessage = StringTable.Get(7884);
        private static bool keyGenerated = false;
        /// <summary>
        /// Index i is the weight of part i, and index 0 never scores. The threshold of 20 is
        /// reached by any two of parts 1 to 3, or by part 4 alone.
        /// </summary>
        private static int[] partWeights = { 0, 10, 10, 10, 50 };

        protected XB()
        {
        }

        public static String GenerateKey(int context)
        {
            if (keyGenerated)
                return cachedKey;

            // If a lookup throws, its part keeps this placeholder text in the key. If a lookup
            // returns empty, its part is empty in the key.
            String diskSerial = StringTable.Get(6966), cpuId = StringTable.Get(6966), macId = StringTable.Get(6966), productId = StringTable.Get(6966), missingParts = String.Empty;
            int idSweight = 0;
            
            // Each of the four blocks below adds the part's weight only for a non-empty result. An
            // empty result or an exception appends the part number and a separator to
            // missingParts, and exceptions are also logged.
            try
            {
                diskSerial = GetBaseboardSerialNumber(context);
                
                if (diskSerial.Length == 0)
                {
                    missingParts += 1.ToString() + StringTable.Get(6969);
                }
                else
                {
                    idSweight += partWeights[1];
                }
            }
            catch(Exception ex)
            {
                MessageBoxHelper.InfoLog(StringTable.Get(6972), ex.Message, context);
                missingParts += 1.ToString() + StringTable.Get(6969);

            }
            try
            {
                cpuId = GetCPUId(context);
                if (cpuId.Length == 0)
                {
                    missingParts += 2.ToString() + StringTable.Get(6969);
                }
                else
                {
                    idSweight += partWeights[2];
                }
            }
            catch(Exception ex)
            {
                MessageBoxHelper.InfoLog(StringTable.Get(6979), ex.Message, context);
                missingParts += 2.ToString() + StringTable.Get(6969);

            }
            try
            {
                macId = GetMacId(context);

                if (macId.Length == 0)
                {
                    missingParts += 3.ToString() + StringTable.Get(6969);
                }
                else
                {
                    idSweight += partWeights[3];

                }
            }
            catch(Exception ex)
            {
                MessageBoxHelper.InfoLog(StringTable.Get(6986), ex.Message, context);
                missingParts += 3.ToString() + StringTable.Get(6969);
            }
            try
            {
                productId = GetReg(context);
                if (productId.Length == 0)
                {
                    missingParts += 4.ToString() + StringTable.Get(6969);
                }
                else {
                    idSweight += partWeights[4];
                }
            }
            catch(Exception ex)
            {
                MessageBoxHelper.InfoLog(StringTable.Get(6993), ex.Message, context);
                missingParts += 4.ToString() + StringTable.Get(6969);
            }

            // Example: only parts 1 and 2 found gives 10 + 10 = 20 and passes. Only part 3 found
            // gives 10 and throws, with missingParts listing 1, 2 and 4. Nothing is cached on this
            // path, so the next call runs every lookup again.
            if (idSweight < 20)
            {
                throw new Exception(keyErrorMessage + missingParts);
            }

            String source = StringTable.Get(7000) + diskSerial + StringTable.Get(7009) + cpuId + StringTable.Get(7009) + macId + StringTable.Get(7009) + productId;
            UnicodeEncoding byteConverter = new UnicodeEncoding();
            // UTF-16 bytes are Base64-encoded. CheckKey reverses this with the same
            // UnicodeEncoding before splitting on tabs.
            cachedKey = Convert.ToBase64String(byteConverter.GetBytes(source));

            keyGenerated = true;
            return cachedKey;
        }
        /// <summary>
        /// Throws FormatException if productId is not valid Base64, and passes on any exception
        /// from GenerateKey. Element 0 of both keys must match exactly before any part is scored.
        /// Example: element 0 matches and part 4 matches gives 50, so true. Only part 2 matches
        /// gives 10, so false.
        /// </summary>
        public static bool CheckKey(String productId, int context) {
            int idSweight = 0;
            char[] delimitor = { '\t' };

            byte[] keyBytes = Convert.FromBase64String(productId);
            UnicodeEncoding encoding = new UnicodeEncoding();
            String keyText = encoding.GetString(keyBytes);
            byte[] localKeyBytes = Convert.FromBase64String(XB.GenerateKey(context));
           
            String localKeyText = encoding.GetString(localKeyBytes);
           
            String[] str1 = keyText.Split(delimitor);
            String[] str2 = localKeyText.Split(delimitor);
            if (str2[0] == str1[0])
            {
                for (int i = 0; i < str1.Length; i++)
                {
                    if (i != 0)
                    {
                        // Stops at index 5 or at the end of the local parts, so extra elements in
                        // the supplied key are ignored.
                        if (i >= partWeights.Length || i >= str2.Length)
                        {
                            break;
                        }
                        // Parts of two characters or fewer never score, even when equal.
                        if (str1[i].Length > 2 && str2[i].Length > 2)
                        {
                            if (str1[i] == str2[i])
                            {
                                idSweight += partWeights[i];
                            }
                        }
                    }
                }
                
            }


            return idSweight >= 20;
        }


       
        /// <summary>
        /// Takes a drive letter from the assembly's code-base directory after removing a configured
        /// substring, then reads one property of a WMI object whose path includes that letter. Five
        /// attempts run in sequence, each inside the previous one's catch: the default scope, then
        /// a configured scope without privileges, with privileges, with a context entry of 64, and
        /// finally with 32. Only the last attempt's exception reaches GenerateKey.
        /// </summary>
        private static String GetBaseboardSerialNumber(int context)
        {
            string serial = string.Empty;

            // Keeps only the first character of the cleaned directory. An empty string throws
            // here.
            string drive = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).Replace(StringTable.Get(7012), "")[0].ToString();
            if ((drive == "") || (drive == null))
                drive = StringTable.Get(7025);

            try
            {
                ManagementObject mo = new ManagementObject(StringTable.Get(7028) + drive + StringTable.Get(7085));
                mo.Get();
                serial = mo[StringTable.Get(7090)].ToString();
                mo.Dispose();
            }
            catch
            {
                try
                {
                    ManagementScope scope = new ManagementScope(StringTable.Get(7127));
                    scope.Options.EnablePrivileges = false;
                    scope.Options.Impersonation = System.Management.ImpersonationLevel.Impersonate;
                    scope.Connect();

                    ManagementObject wmiClass = new ManagementObject(scope, new ManagementPath(StringTable.Get(7154) + drive + StringTable.Get(7211)), null);
                    wmiClass.Get();
                    serial = wmiClass[StringTable.Get(7090)].ToString();
                    wmiClass.Dispose();
                }
                catch
                {
                    try
                    {
                        ManagementScope scope = new ManagementScope(StringTable.Get(7216));
                        scope.Options.EnablePrivileges = true;
                        scope.Options.Impersonation = System.Management.ImpersonationLevel.Impersonate;
                        scope.Connect();

                        ManagementObject wmiClass = new ManagementObject(scope, new ManagementPath(StringTable.Get(7154) + drive + StringTable.Get(7211)), null);
                        wmiClass.Get();
                        serial = wmiClass[StringTable.Get(7090)].ToString();
                        wmiClass.Dispose();
                    }
                    catch
                    {

                        try
                        {
                            ManagementScope scope = new ManagementScope(StringTable.Get(7216));
                            scope.Options.Context.Add(StringTable.Get(7245), 64);
                            scope.Connect();

                            ManagementObject wmiClass = new ManagementObject(scope, new ManagementPath(StringTable.Get(7154) + drive + StringTable.Get(7211)), null);
                            wmiClass.Get();
                            serial = wmiClass[StringTable.Get(7090)].ToString();
                            wmiClass.Dispose();
                        }
                        catch
                        {
                            ManagementScope scope = new ManagementScope(StringTable.Get(7216));
                            scope.Options.Context.Add(StringTable.Get(7245), 32);
                            scope.Connect();

                            ManagementObject wmiClass = new ManagementObject(scope, new ManagementPath(StringTable.Get(7154) + drive + StringTable.Get(7211)), null);
                            wmiClass.Get();
                            serial = wmiClass[StringTable.Get(7090)].ToString();
                            wmiClass.Dispose();
                        }
                    }
                }
            }

            return serial;
        }
        /// <summary>
        /// Runs a configured WMI query and keeps the first result whose named property is
        /// non-empty, with a configured substring removed. A null property throws and sends control
        /// to the fallback. The fallback repeats the query once on a configured scope with a
        /// context entry of 64, and any error there reaches GenerateKey.
        /// </summary>
        private static String GetCPUId(int context)
        {
            string cpuInfo = string.Empty;

            ObjectQuery q = new ObjectQuery(StringTable.Get(7290));
            try
            {
                using (System.Management.ManagementObjectSearcher objSearcher = new System.Management.ManagementObjectSearcher())
                {
                    objSearcher.Query = q;
                    ManagementObjectCollection searcher = objSearcher.Get();
                    // Each result is disposed before the loop moves on or breaks, so only the
                    // chosen string is kept.
                    foreach (ManagementObject queryObj in searcher)
                    {
                        cpuInfo = queryObj[StringTable.Get(7432)].ToString();
                        if (cpuInfo.Length > 0)
                        {
                            queryObj.Dispose();
                            break;
                        }
                        queryObj.Dispose();
                    }
                    // The substring is removed after the loop from whichever value was kept last.
                    // That value is empty if no result had a non-empty property.
                    cpuInfo = cpuInfo.Replace(StringTable.Get(5493), "");
                }
            }
            catch
            {
                ManagementScope scope = new ManagementScope(StringTable.Get(7216));
                scope.Options.Context.Add(StringTable.Get(7245), 64);
                scope.Connect();
                using (ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(scope, q))
                {
                    foreach (ManagementObject queryObj in objSearcher.Get())
                    {
                        cpuInfo = queryObj[StringTable.Get(7432)].ToString();
                        if (cpuInfo.Length > 0)
                        {
                            queryObj.Dispose();
                            break;
                        }
                        queryObj.Dispose();
                    }
                    cpuInfo = cpuInfo.Replace(StringTable.Get(5493), "");
                }
            }

            return cpuInfo;
        }
        /// <summary>
        /// Lists instances of a configured WMI class and returns the first non-empty value of one
        /// property. If anything throws, it retries on a configured scope with a context entry of
        /// 64. If no instance has a non-empty value, the result is empty.
        /// </summary>
        private static String GetMacId(int context)
        {
            string id = string.Empty;

            ManagementObjectCollection MOC = null;
            try
            {
                ManagementClass cimobject = new ManagementClass(StringTable.Get(7453));
                MOC = cimobject.GetInstances();
                foreach (ManagementObject MO in MOC)
                {
                    id = MO.Properties[StringTable.Get(7484)].Value.ToString();
                    if (id.Length > 0)
                    {
                        MO.Dispose();
                        break;
                    }
                    MO.Dispose();
                }
            }
            catch
            {
                ManagementScope scope = new ManagementScope(StringTable.Get(7216));
                scope.Options.Context.Add(StringTable.Get(7245), 64);
                scope.Connect();
                ManagementClass cimobject2 = new ManagementClass(scope, new ManagementPath(StringTable.Get(7453)), null);
                MOC = cimobject2.GetInstances();
                foreach (ManagementObject MO in MOC)
                {
                    id = MO.Properties[StringTable.Get(7484)].Value.ToString();
                    if (id.Length > 0)
                    {
                        MO.Dispose();
                        break;
                    }
                    MO.Dispose();
                }
            }
            return id;
        }
        /// <summary>
        /// On OS major versions below 6, finds the first subkey under a configured path whose name
        /// starts with a configured prefix. It formats that subkey's binary value byte by byte and
        /// turns the Crc32 output into a decimal string. Errors there are logged and swallowed. If
        /// nothing was produced, including always on version 6 and later, the value comes from
        /// GetRegNative on a 64-bit system or from GetRegNew otherwise.
        /// </summary>
        private static String GetReg(int context)
        {
            string regValue = string.Empty;
            try
            {
                if (System.Environment.OSVersion.Version.Major < 6)
                {
                    using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(StringTable.Get(7507), RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
                    {
                        if (rk != null)
                        {
                            foreach (string s in rk.GetSubKeyNames())
                            {
                                if (s.IndexOf(StringTable.Get(7528)) == 0)
                                {
                                    using (RegistryKey skName = rk.OpenSubKey(s, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
                                    {
                                        // A missing value gives null, which throws in the loop.
                                        // The exception is logged and leads to the fallback below.
                                        byte[] bytes = (byte[])skName.GetValue(StringTable.Get(7551));
                                        StringBuilder builder = new StringBuilder();
                                        foreach (byte b in bytes)
                                        {
                                            builder.AppendFormat(StringTable.Get(7582), b);
                                        }
                                        Crc32 decryptor = new Crc32();
                                        var decrypted = decryptor.Compute(Encoding.ASCII.GetBytes(builder.ToString()));
                                        // Only the first four bytes of the result are read, in
                                        // machine byte order. Example: bytes 01 00 00 00 on a
                                        // little-endian machine give "1".
                                        regValue = Convert.ToString(BitConverter.ToUInt32(decrypted, 0));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBoxHelper.InfoLog(StringTable.Get(7597), ex.Message, context);
            }
            if (regValue.Length == 0)
            {
                if (Is64BitOperatingSystem(context))
                {
                    regValue = GetRegNative(context);
                }
                else
                {
                    regValue = GetRegNew(context);
                }
            }
            return regValue;
        }
        /// <summary>
        /// Returns true when a configured property of the first WMI result that has it contains a
        /// configured substring. If the first search throws, the search is retried on a scope with
        /// a context entry of 64. Returns false when no result has the property.
        /// </summary>
        private static bool Is64BitOperatingSystem(int context)
        {
            bool isWow64 = false;
            ObjectQuery osQuery = new ObjectQuery(StringTable.Get(7604));
            try
            {
                using (ManagementObjectSearcher osSearcher = new ManagementObjectSearcher(new ManagementScope(StringTable.Get(7216)), osQuery))
                {
                    foreach (ManagementObject osInfo in osSearcher.Get())
                    {
                        if (osInfo[StringTable.Get(7675)] != null)
                        {
                            String osArchitecture = osInfo[StringTable.Get(7675)].ToString();
                            isWow64 = osArchitecture.IndexOf(StringTable.Get(7704)) != -1;
                            osInfo.Dispose();
                            break;
                        }
                        osInfo.Dispose();
                    }
                }
            }
            catch
            {
                var scope = new ManagementScope(StringTable.Get(7216));
                scope.Options.Context.Add(StringTable.Get(7245), 64);
                scope.Connect();
                using (ManagementObjectSearcher osSearcher = new ManagementObjectSearcher(scope, osQuery))
                {
                    foreach (ManagementObject osInfo in osSearcher.Get())
                    {
                        if (osInfo[StringTable.Get(7675)] != null)
                        {
                            String osArchitecture = osInfo[StringTable.Get(7675)].ToString();
                            isWow64 = osArchitecture.IndexOf(StringTable.Get(7704)) != -1;
                            osInfo.Dispose();
                            break;
                        }
                        osInfo.Dispose();
                    }
                }
            }
            return isWow64;
        }
        /// <summary>
        /// Opens the configured path through the managed registry API and converts the first
        /// existing of two configured values with GetString. A missing key or missing values give
        /// an empty result. A value that is not a byte array throws InvalidCastException, which is
        /// logged.
        /// </summary>
        private static string GetRegNew(int context)
        {
            string csname = string.Empty;
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(regKeyPath, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
                {
                    if (rk != null)
                    {
                        String[] valueNames = rk.GetValueNames();
                        foreach (String valueName in valueNames)
                        {
                            // GetString always returns a non-empty number, so the second name is
                            // tried only when the first is absent.
                            if (valueName.CompareTo(StringTable.Get(7709)) == 0)
                            {
                                csname = GetString((byte[])rk.GetValue(StringTable.Get(7709)));
                                break;
                            }
                        }
                        if (csname.Length == 0)
                        {
                            foreach (String valueName in valueNames)
                            {
                                if (valueName.CompareTo(StringTable.Get(7742)) == 0)
                                {

                                    csname = GetString((byte[])rk.GetValue(StringTable.Get(7742)));
                                    break;
                                }
                            }
                        }
                    }
                }
            }catch(Exception ex) 
            {
                MessageBoxHelper.InfoLog(StringTable.Get(7777), ex.Message, context);
            }
            return csname;
        }

        
        
        /// <summary>
        /// Formats each byte as text, passes the ASCII of that text through Crc32.Compute, and reads the
        /// first four result bytes as a UInt32. Fewer than four decrypted bytes would throw.
        /// </summary>
        private static String GetString(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                // GetReg applies the same per-byte format and checksum inline, so both paths
                // produce numbers in the same form.
                builder.AppendFormat(StringTable.Get(7582), b);
            }
            Crc32 decryptor = new Crc32();
            var decrypted = decryptor.Compute(Encoding.ASCII.GetBytes(builder.ToString()));
            return Convert.ToString(BitConverter.ToUInt32(decrypted, 0));

        }

        /// <summary>
        /// Opens the configured path in the 64-bit registry view, so a 32-bit process still reads
        /// the native hive. It then queries the two configured values in order into a 164-byte
        /// buffer. A non-zero status, such as for a value larger than the buffer, leaves the result
        /// empty. The handle is closed in finally whenever opening succeeded.
        /// </summary>
        private static String GetRegNative(int context)
        {
            String result = string.Empty;
            // The cast to int wraps the value to a negative number, so on a 64-bit process the
            // IntPtr is sign-extended to the form the predefined handle takes there.
            IntPtr HKLM = new IntPtr((int)hkeyLocalMachine);
            IntPtr phkResult = IntPtr.Zero;
            try
            {
                int status = RegOpenKeyEx(HKLM, regKeyPath, IntPtr.Zero, KEY_READ | KEY_WOW64_64KEY, out phkResult);
                if (status == 0)
                {
                    RegistryValueKind lpType = RegistryValueKind.Binary;
                    // GetString receives the whole 164-byte buffer, whatever size lpcbData reports
                    // back, so unused trailing bytes are part of the checksum input.
                    int lpcbData = 164;
                    byte[] lpData = new byte[lpcbData];
                    status = RegQueryValueEx(phkResult, StringTable.Get(7709), IntPtr.Zero, ref lpType, lpData, ref lpcbData);
                    if (status == 0)
                    {
                        result = GetString(lpData);
                    }
                    else
                    {
                        status = RegQueryValueEx(phkResult, StringTable.Get(7742), IntPtr.Zero, ref lpType, lpData, ref lpcbData);
                        if (status == 0)
                        {
                            result = GetString(lpData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.InfoLog(StringTable.Get(7786), ex.Message, context);
            }
            finally
            {
                if (IntPtr.Zero != phkResult)
                {
                    int num = RegCloseKey(phkResult);
                }
            }
            return result;
        }
        /// <summary>
        /// These registry functions return 0 on success and a Win32 error code otherwise, which is
        /// why status is compared with 0.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(
           IntPtr hKey,
           string subKey,
           IntPtr ulOptions,
           int samDesired,
           out IntPtr hkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueEx(
           IntPtr hKey,
           string lpValueName,
           IntPtr lpReserved,
           ref RegistryValueKind lpType,
           [Out] byte[] lpData,
           ref int lpcbData);


        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegCloseKey(IntPtr hKey);
        /// <summary>
        /// The values match the part numbers used in missingParts and the indexes of partWeights.
        /// </summary>
        private enum KeyPart
        {
            None = 0,
            DiskSerial = 1,
            CpuId = 2,
            MacAddress = 3,
            ProductId = 4
        }

    }
}
