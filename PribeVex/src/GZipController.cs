/*
 * Unpacks a gzip-compressed tar archive into a folder by reading 512-byte tar headers straight out
 * of the GZipStream. For each entry, the header gives the name, size and type. The data is read
 * whole into memory and the padding up to the next block boundary is skipped. Then a directory is
 * made or a file is written. A GNU long-name entry carries the name of the entry that follows it,
 * held in longName for one turn of the loop.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GZipController
{
    /// <summary>
    /// 다운로드한 패키지(gzip 으로 압축한 tar : `tar czf`)를 폴더에 푼다.
    /// </summary>
    public static class GZipController
    {
        public static void DecompressToDirectory(string gzPath, string dir)
        {
            Directory.CreateDirectory(dir);
            using (FileStream file = File.OpenRead(gzPath))
            using (GZipStream gz = new GZipStream(file, CompressionMode.Decompress))
            {
                byte[] header = new byte[512];
                string longName = null;
                // Stops at the end of the stream or at a header whose first byte is 0, as in the
                // zero blocks that close a tar archive.
                while (ReadFull(gz, header, 512) && header[0] != 0)
                {
                    string name = longName ?? Field(header, 0, 100);
                    string prefix = Field(header, 345, 155);
                    // The ustar prefix is prepended only when no long name came before this entry.
                    if (longName == null && prefix.Length > 0 && Field(header, 257, 5) == "ustar")
                    {
                        name = prefix + "/" + name;
                    }
                    longName = null;
                    // The size is octal text, and the leading "0" turns an empty field into 0
                    // instead of an exception; "00000001750" gives 1000 bytes.
                    long size = Convert.ToInt64("0" + Field(header, 124, 12).Trim(), 8);
                    byte[] data = new byte[size];
                    ReadFull(gz, data, (int)size);
                    // Skips to the next block boundary: for 1000 bytes, (512 - 488) % 512 = 24
                    // bytes; a multiple of 512 skips none.
                    ReadFull(gz, new byte[(512 - size % 512) % 512], (int)((512 - size % 512) % 512));

                    string path = Path.Combine(dir, name);
                    // Entry types other than L, 5, 0 and NUL, such as links, are read past and not
                    // written.
                    switch ((char)header[156])
                    {
                        case 'L': // GNU 긴 이름 : 다음 항목의 이름
                            longName = Encoding.UTF8.GetString(data).TrimEnd('\0');
                            break;
                        case '5':
                            Directory.CreateDirectory(path);
                            break;
                        case '0':
                        case '\0':
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            File.WriteAllBytes(path, data);
                            break;
                    }
                }
            }
        }

        private static string Field(byte[] header, int index, int count)
        {
            return Encoding.UTF8.GetString(header, index, count).Split('\0')[0];
        }

        private static bool ReadFull(Stream stream, byte[] buf, int count)
        {
            int total = 0;
            while (total < count)
            {
                int len = stream.Read(buf, total, count - total);
                if (len <= 0)
                {
                    return false;
                }
                total += len;
            }
            return true;
        }
    }
}
