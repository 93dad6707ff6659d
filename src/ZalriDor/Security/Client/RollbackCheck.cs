namespace ZalriDor.Security.Client
{
    using System;
    using System.Collections;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Security;

    /// <summary><para>Class in charge of detecting time rollbacks</para></summary>
    public class RollbackCheck
    {
        // Marks files written in the current storage format
        const int STORAGE_FORMAT_MARKER = 0x52424331;

        public RollbackCheck()
        {
        }

        /// <summary>
        /// Checks whether the system clock seems to have been rolled back
        /// </summary>
        /// <param name="prodID">Product ID</param>
        /// <returns>True if a rollback is detected, otherwise False</returns>
        public static bool IsClockRolledBack(int prodID)
        {
            bool rolledBack = false;

            // Any storage error is swallowed, so a failure reads as no rollback.
            try
            {
                // Get isolated storage for the app domain
                IsolatedStorageFile storageFile = (IsolatedStorageFile)IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

                DateTime lastSaveTime = GetLastSaveTime(storageFile, prodID);
                // A stored time more than five days ahead of now counts as a rollback, so small
                // clock corrections pass. For example, with a stored 10 June 12:00 UTC and now 4
                // June 12:00, the limit is 9 June 12:00, so this reports a rollback.
                if (lastSaveTime > DateTime.UtcNow.AddDays(5))
                {
                    // The stored time is left as it is, so later checks keep reporting until the
                    // clock passes it again.
                    rolledBack = true;
                }
                else
                {
                    // Record this time as the most recent
                    SaveCurrentDate(storageFile, prodID);
                }
            }
            catch
            {

            }
            return rolledBack;
        }
        #region Isolated Storage

        static string STORAGE_FILE
        {
            get
            {
                byte[] data = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                string result = string.Empty;

                int i = 0;
                foreach (char char_value in Obfuscation.OB_87915376("\x8CDB\x8C95\x8CFC\x8D83\x8D94\x8DCF\x8DFB\x8DAC\x8D89\x8DCF\x8DCF\x8E0A\x8DDF\x8EB0\x8E47\x8E22\x8E22\x8E18\x8E0A\x9295\x9283\x9371\x9488\x93B3\x9355"))
                {
                    result += (char)((byte)char_value ^ data[i]);
                    if (++i >= data.Length) i = 0;
                }
                return result;
            }
        }

        static string GetClockStorageEntryName(int prodID)
        {
            // Each product has its own key in the one shared file.
            return Obfuscation.OB_64937322("\x92B9\x9246\x91F3\x9218\x91E5\x9256\x9261\x91E5\x9246\x927D") + prodID.ToString();
        }

        /// <summary>
        /// Reads the stored entries; content in an unknown format yields an empty table
        /// </summary>
        static Hashtable ReadEntries(Stream file)
        {
            Hashtable tableEntries = new Hashtable();
            try
            {
                BinaryReader reader = new BinaryReader(file);
                // For an unknown format, the caller rewrites the file from the start, keeping only
                // the entries it adds.
                if (reader.ReadInt32() != STORAGE_FORMAT_MARKER) return tableEntries;

                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string key = reader.ReadString();
                    // A duplicate key keeps the last value read.
                    tableEntries[key] = DateTime.FromBinary(reader.ReadInt64());
                }
            }
            catch (EndOfStreamException)
            {
                // A truncated file drops every entry rather than returning only those read before
                // the end.
                tableEntries.Clear();
            }
            catch (ArgumentException)
            {
                // DateTime.FromBinary rejects invalid values, and this likewise empties the table.
                tableEntries.Clear();
            }
            return tableEntries;
        }

        /// <summary>
        /// Writes the entries at the current position of the stream
        /// </summary>
        static void WriteEntries(Stream file, Hashtable tableEntries)
        {
            BinaryWriter writer = new BinaryWriter(file);
            // The layout is an Int32 marker, an Int32 count, then count pairs of a length-prefixed
            // string and an Int64.
            writer.Write(STORAGE_FORMAT_MARKER);
            writer.Write(tableEntries.Count);
            foreach (DictionaryEntry entry in tableEntries)
            {
                writer.Write((string)entry.Key);
                // ToBinary keeps the DateTimeKind, so a UTC time reads back as UTC for the
                // comparison with UtcNow.
                writer.Write(((DateTime)entry.Value).ToBinary());
            }
            writer.Flush();
        }

        /// <summary>
        /// Extracts the last save time out of storage (in UTC)
        /// </summary>
        static DateTime GetLastSaveTime(IsolatedStorageFile storageFile, int prodID)
        {
            // A missing file or entry yields now, which never exceeds the five-day limit, so a
            // first run always passes and saves a record.
            DateTime lastTime = DateTime.UtcNow; // If the clock entry is not found, we assume there is no rollback

            // Does file exist?
            string[] files = storageFile.GetFileNames(STORAGE_FILE);
            if (files.Length > 0)
            {
                Stream file = null;

                try
                {
                    // Open file
                    file = new IsolatedStorageFileStream(STORAGE_FILE, FileMode.Open, storageFile);

                    // Deserialize data
                    Hashtable prodTableEntries = ReadEntries(file);

                    if (prodTableEntries.ContainsKey(GetClockStorageEntryName(prodID)))
                    {
                        lastTime = (DateTime)prodTableEntries[GetClockStorageEntryName(prodID)];
                    }
                }
                finally
                {
                    // Close file
                    if (file != null) file.Close();
                }
            }
            return lastTime;
        }

        /// <summary>
        /// Deletes the key from the storage file if it exists
        /// </summary>
        /// <param name="prodID">Product ID</param>
        public static void DeleteDate(int prodID)
        {
            // Get isolated storage for the app domain
            IsolatedStorageFile storageFile = (IsolatedStorageFile)IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

            // Does file exist?
            string[] files = storageFile.GetFileNames(STORAGE_FILE);
            if (files.Length > 0)
            {
                Stream file = null;

                try
                {
                    // Open file
                    file = new IsolatedStorageFileStream(STORAGE_FILE, FileMode.Open, storageFile);
                    if (file != null)
                    {
                        try
                        {
                            // Deserialize data
                            Hashtable prodTableEntries = ReadEntries(file);
                            prodTableEntries.Remove(GetClockStorageEntryName(prodID));
                            // The stream is not truncated, so after a removal, stale bytes may
                            // remain past the last entry. The reader stops after count entries and
                            // ignores them.
                            file.Seek(0, SeekOrigin.Begin);
                            WriteEntries(file, prodTableEntries);
                        }
                        finally
                        {
                            file.Close();
                        }
                    }
                }
                finally
                {
                    // Close file
                    if (file != null) file.Close();
                }

            }
        }

        /// <summary>
        /// Stores the current date inside isolated storage
        /// </summary>
        static void SaveCurrentDate(IsolatedStorageFile storageFile, int prodID)
        {
            // Create or open existing file
            if (storageFile.GetFileNames(STORAGE_FILE).Length == 0)
            {
                Stream file = new IsolatedStorageFileStream(STORAGE_FILE, FileMode.Create, storageFile);
                if (file != null)
                {
                    try
                    {
                        Hashtable tableEntries = new Hashtable();
                        tableEntries[GetClockStorageEntryName(prodID)] = DateTime.UtcNow;

                        // Serialize class
                        WriteEntries(file, tableEntries);
                    }
                    finally
                    {
                        file.Close();
                    }
                }
            }
            else
            {
                Stream file = new IsolatedStorageFileStream(STORAGE_FILE, FileMode.Open, storageFile);
                if (file != null)
                {
                    try
                    {
                        // Get entries
                        Hashtable tableEntries = ReadEntries(file);

                        tableEntries[GetClockStorageEntryName(prodID)] = DateTime.UtcNow;

                        // Write out new entries
                        long seek = file.Seek(0, SeekOrigin.Begin);

                        // Serialize class back
                        WriteEntries(file, tableEntries);
                    }
                    finally
                    {
                        file.Close();
                    }
                }
            }
        }
        #endregion
    }
}
