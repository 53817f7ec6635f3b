// Stands in for the native "lzip" zip plug-in, written over SharpZipLib (ICSharpCode.SharpZipLib.Zip).
// Only the members the scripts call. Like the plug-in, errors come back as negative numbers, not exceptions.
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

public static class lzip
{
    private static int codePage = 65001;

    private static StringCodec Codec => codePage == 65001 ? StringCodec.FromEncoding(Encoding.UTF8) : StringCodec.Default;

    /// <summary>Code page for entry names: 65001 is UTF-8, anything else the system default (names are written as UTF-8).</summary>
    public static void setEncoding(int codePage) { lzip.codePage = codePage; }

    /// <summary>
    /// Extracts every entry of zipArchive (or of fileBuffer when given) under outPath. progress[0] counts
    /// the entries extracted, progress2[0] the bytes written. Returns 1, or -1 when the archive can't be
    /// opened, -2 on a wrong password or damaged entry, -3 on a write error.
    /// </summary>
    public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] fileBuffer = null, ulong[] progress2 = null, string password = null)
    {
        ZipFile zip;
        try
        {
            Stream input = fileBuffer != null ? new MemoryStream(fileBuffer) : File.OpenRead(zipArchive);
            try { zip = new ZipFile(input, false, Codec); }
            catch { input.Dispose(); throw; }
        }
        catch (Exception) { return -1; }

        using (zip)
        {
            if (!string.IsNullOrEmpty(password)) { zip.Password = password; }
            string root = Path.GetFullPath(outPath);
            string rootSlash = Path.EndsInDirectorySeparator(root) ? root : root + Path.DirectorySeparatorChar;
            try { Directory.CreateDirectory(root); }
            catch (Exception) { return -3; }

            foreach (ZipEntry entry in zip)
            {
                string target = Path.GetFullPath(Path.Combine(root, entry.Name.TrimStart('/', '\\')));
                if (!target.StartsWith(rootSlash, StringComparison.Ordinal) && target + Path.DirectorySeparatorChar != rootSlash) { return -2; }
                try
                {
                    if (entry.IsDirectory) { Directory.CreateDirectory(target); }
                    else if (entry.IsFile)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        Stream data;
                        try { data = zip.GetInputStream(entry); }
                        catch (Exception) { return -2; }
                        using (data)
                        using (FileStream output = File.Create(target))
                        {
                            byte[] buffer = new byte[81920];
                            int read;
                            while (true)
                            {
                                try { read = data.Read(buffer, 0, buffer.Length); }
                                catch (Exception) { return -2; }
                                if (read <= 0) { break; }
                                output.Write(buffer, 0, read);
                                if (progress2 != null && progress2.Length > 0) { progress2[0] += (ulong)read; }
                            }
                        }
                    }
                }
                catch (Exception) { return -3; }
                if (progress != null && progress.Length > 0) { progress[0]++; }
            }
        }
        return 1;
    }

    /// <summary>
    /// Writes inFilePath[i] into zipArchive as fileName[i] (the file's own name when missing), encrypted
    /// (ZipCrypto) when password is not empty. append keeps the entries of an existing archive.
    /// progress[0] counts the files added. Returns 1, or -1 on bad arguments or a missing file, -2 on error.
    /// </summary>
    public static int compress_File_List(int levelOfCompression, string zipArchive, string[] inFilePath, int[] progress, bool append, string[] fileName, string password)
    {
        if (string.IsNullOrEmpty(zipArchive) || inFilePath == null) { return -1; }
        foreach (string path in inFilePath) { if (path == null || !File.Exists(path)) { return -1; } }

        string temp = zipArchive + ".tmp";
        try
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(zipArchive));
            Directory.CreateDirectory(dir);
            using (ZipOutputStream zos = new ZipOutputStream(File.Create(temp), Codec))
            {
                zos.SetLevel(Math.Clamp(levelOfCompression, 0, 9));
                if (!string.IsNullOrEmpty(password)) { zos.Password = password; }

                if (append && File.Exists(zipArchive))
                {
                    using (ZipFile old = new ZipFile(File.OpenRead(zipArchive), false, Codec))
                    {
                        if (!string.IsNullOrEmpty(password)) { old.Password = password; }
                        foreach (ZipEntry e in old)
                        {
                            ZipEntry copy = new ZipEntry(e.Name) { DateTime = e.DateTime };
                            if (e.IsFile) { copy.Size = e.Size; }
                            zos.PutNextEntry(copy);
                            if (e.IsFile) { using (Stream data = old.GetInputStream(e)) { data.CopyTo(zos); } }
                            zos.CloseEntry();
                        }
                    }
                }

                for (int i = 0; i < inFilePath.Length; i++)
                {
                    string name = fileName != null && i < fileName.Length && fileName[i] != null ? fileName[i] : Path.GetFileName(inFilePath[i]);
                    FileInfo info = new FileInfo(inFilePath[i]);
                    zos.PutNextEntry(new ZipEntry(ZipEntry.CleanName(name)) { DateTime = info.LastWriteTime, Size = info.Length });
                    using (FileStream input = info.OpenRead()) { input.CopyTo(zos); }
                    zos.CloseEntry();
                    if (progress != null && progress.Length > 0) { progress[0]++; }
                }
            }
            File.Move(temp, zipArchive, true);
            return 1;
        }
        catch (Exception)
        {
            try { File.Delete(temp); } catch (Exception) { }
            return -2;
        }
    }
}
