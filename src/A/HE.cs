using System.IO;
using System.IO.Compression;

namespace A
{
    /// <summary>
    /// Packs one named entry into a zip archive held in memory.
    /// </summary>
    public class HE
    {
        private string entryName;
        private byte[] entryData;

        public void CA(string name, byte[] data)
        {
            entryName = name;
            entryData = data;
        }

        public MemoryStream CA()
        {
            MemoryStream ms = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                using (Stream s = zip.CreateEntry(entryName).Open())
                {
                    s.Write(entryData, 0, entryData.Length);
                }
            }
            ms.Position = 0;
            return ms;
        }
    }

    /// <summary>
    /// Unpacks one named entry of a zip archive, as HE packs it. Returns null when the archive
    /// has no such entry.
    /// </summary>
    public class StreamInflater
    {
        private readonly Stream source;

        public StreamInflater(Stream source)
        {
            this.source = source;
        }

        public MemoryStream Inflate(string entryName)
        {
            using (ZipArchive zip = new ZipArchive(source, ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = zip.GetEntry(entryName);
                if (entry == null)
                {
                    return null;
                }
                MemoryStream ms = new MemoryStream();
                using (Stream s = entry.Open())
                {
                    s.CopyTo(ms);
                }
                ms.Position = 0;
                return ms;
            }
        }
    }
}
