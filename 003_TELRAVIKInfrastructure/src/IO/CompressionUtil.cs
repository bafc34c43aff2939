using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using TELRAVIK.Infrastructure.Exceptions;

namespace TELRAVIK.Infrastructure.IO
{
    /// <summary>
    /// Packs text or files into ZIP archives and unpacks them, using a fixed TELRAVIK folder under
    /// the temp path as its working area. An archive's bytes travel inside a string as one char per
    /// byte, so the string from Compression can be fed to Descompression to get the text back. Most
    /// methods delete and recreate the working folder first, so calls must not overlap. A returned
    /// path points into a folder that the next such call wipes, so callers must use it before
    /// calling again.
    /// </summary>
    public static class CompressionUtil
    {
        public static string Compression(string str)
        {
            // The folder is wiped first so that the archive holds only the file written below.
            var pathTemp = Path.Combine(Path.GetTempPath(), "TELRAVIK");

            if (Directory.Exists(pathTemp))
                Directory.Delete(pathTemp, true);

            Directory.CreateDirectory(pathTemp);

            var pathTempFile = Path.Combine(pathTemp, "NIBackupFile.txt");

            // An older archive is deleted first because CreateFromDirectory throws IOException
            // when the destination already exists.
            var pathCompressedFile = Path.Combine(Path.GetTempPath(), "NICompressedFile.zip");

            if (File.Exists(pathCompressedFile))
                File.Delete(pathCompressedFile);

            using (FileStream fs = File.Create(pathTempFile))
            {
                // UTF8Encoding(true) only affects GetPreamble, and GetBytes emits no BOM, so the
                // file holds plain UTF-8 bytes.
                Byte[] info = new UTF8Encoding(true).GetBytes(str);
                fs.Write(info, 0, info.Length);
            }

            // Passing false names entries relative to the folder, so the archive root holds
            // NIBackupFile.txt, which Descompression later reads by that name.
            ZipFile.CreateFromDirectory(pathTemp, pathCompressedFile, CompressionLevel.Optimal, false);

            StringBuilder strCompression = new StringBuilder();

            var compressedFile = System.IO.File.ReadAllBytes(pathCompressedFile);

            // Each byte becomes the char with the same code, for example 200 becomes U+00C8, so
            // casting each char back to byte restores the archive exactly.
            foreach (var c in compressedFile)
            {
                strCompression.Append((char)c);
            }

            return strCompression.ToString();
        }

        public static string CompressionFileToString(string path)
        {
            var pathTemp = Path.Combine(Path.GetTempPath(), "TELRAVIK");

            if (Directory.Exists(pathTemp))
                Directory.Delete(pathTemp, true);

            Directory.CreateDirectory(pathTemp);

            var pathTempFile = Path.Combine(pathTemp, "Clientes.nie");

            // File.Copy throws if the source is missing; inside the archive the copy always has
            // the fixed name Clientes.nie, whatever the source file was called.
            File.Copy(path, pathTempFile);

            var pathCompressedFile = Path.Combine(Path.GetTempPath(), "NICompressedFile.zip");

            if (File.Exists(pathCompressedFile))
                File.Delete(pathCompressedFile);

            ZipFile.CreateFromDirectory(pathTemp, pathCompressedFile, CompressionLevel.Optimal, false);

            StringBuilder strCompression = new StringBuilder();

            var compressedFile = System.IO.File.ReadAllBytes(pathCompressedFile);

            foreach (var c in compressedFile)
            {
                strCompression.Append((char)c);
            }

            return strCompression.ToString();
        }

        /// <summary>
        /// Returns a path but does not create the file, after emptying its folder. For example, "x"
        /// gives &lt;temp&gt;/TELRAVIK/x/tempNIFile.tmp, while null wipes the whole TELRAVIK
        /// folder.
        /// </summary>
        public static string GetTempFileName(string pathTemp)
        {
            var path = Path.Combine(Path.GetTempPath(), "TELRAVIK");

            if (pathTemp != null)
                path = Path.Combine(path, pathTemp);

            if (Directory.Exists(path))
                Directory.Delete(path, true);

            Directory.CreateDirectory(path);

            return Path.Combine(path, "tempNIFile.tmp");
        }

        /// <summary>
        /// Works the same way with folder as the root under the temp path; if folder is an absolute
        /// path, Path.Combine ignores the temp path.
        /// </summary>
        public static string GetTempFileName(string folder, string pathTemp)
        {
            var path = Path.Combine(Path.GetTempPath(), folder);

            if (pathTemp != null)
                path = Path.Combine(path, pathTemp);

            if (Directory.Exists(path))
                Directory.Delete(path, true);

            Directory.CreateDirectory(path);

            return Path.Combine(path, "tempNIFile.tmp");
        }

        public static void CompressionFile(string filesource, string filedestination)
        {
            if (File.Exists(filedestination))
                File.Delete(filedestination);

            // Zips the whole folder that contains filesource, not only that file, with entries at
            // the archive root; a folder from GetTempFileName therefore gives an archive with
            // tempNIFile.tmp at its root.
            ZipFile.CreateFromDirectory(Path.GetDirectoryName(filesource), filedestination, CompressionLevel.Optimal, false);
        }

        public static string DescompressionFile(string filesource)
        {
            var pathTemp = Path.Combine(Path.GetTempPath(), "TELRAVIK");

            if (Directory.Exists(pathTemp))
                Directory.Delete(pathTemp, true);

            Directory.CreateDirectory(pathTemp);

            ZipFile.ExtractToDirectory(filesource, pathTemp);

            // The returned path assumes the archive holds tempNIFile.tmp at its root, as
            // CompressionFile produces from a GetTempFileName folder.
            return Path.Combine(pathTemp, "tempNIFile.tmp");
        }

        /// <summary>
        /// folderDestination is deleted recursively before extraction, so any data already in it is
        /// lost.
        /// </summary>
        public static string DescompressionFile(string folderDestination, string filesource)
        {
            if (Directory.Exists(folderDestination))
                Directory.Delete(folderDestination, true);

            Directory.CreateDirectory(folderDestination);

            ZipFile.ExtractToDirectory(filesource, folderDestination);

            return Path.Combine(folderDestination, "tempNIFile.tmp");
        }

        public static string Descompression(string str)
        {
            var pathTemp = Path.Combine(Path.GetTempPath(), "TELRAVIK");

            if (Directory.Exists(pathTemp))
                Directory.Delete(pathTemp, true);

            Directory.CreateDirectory(pathTemp);

            var pathTempFile = Path.Combine(pathTemp, "NIBackupFile.txt");

            var pathCompressedFile = Path.Combine(Path.GetTempPath(), "NIDescompressedFile.zip");

            if (File.Exists(pathCompressedFile))
                File.Delete(pathCompressedFile);

            // This reverses the one-char-per-byte encoding of Compression; each char is cast to
            // byte, so only its low 8 bits are kept.
            Byte[] info = new byte[str.Length];

            for (int i = 0; i < info.Length; i++)
            {
                info[i] = (byte)str[i];
            }

            using (FileStream fs = File.Create(pathCompressedFile))
            {
                fs.Write(info, 0, info.Length);
            }

            // ExtractToDirectory throws InvalidDataException when the bytes are not a valid
            // archive.
            ZipFile.ExtractToDirectory(pathCompressedFile, pathTemp);

            // The entry is read by its fixed name, so only archives made by Compression work here;
            // ReadAllText honors a BOM and otherwise assumes UTF-8.
            return File.ReadAllText(pathTempFile);
        }

        public static string DescompressionFileToString(string path)
        {
            var pathTemp = Path.Combine(Path.GetTempPath(), "TELRAVIK");

            if (Directory.Exists(pathTemp))
                Directory.Delete(pathTemp, true);

            Directory.CreateDirectory(pathTemp);

            var pathCompressedFile = Path.Combine(Path.GetTempPath(), "NIDescompressedFile.zip");

            if (File.Exists(pathCompressedFile))
                File.Delete(pathCompressedFile);

            using (StreamReader sr = new StreamReader(path))
            {
                String text = sr.ReadToEnd();

                // A failure while writing or extracting the archive is replaced by a
                // ValidationException with a fixed message.
                try
                {
                    Byte[] info = new byte[text.Length];

                    for (int i = 0; i < info.Length; i++)
                    {
                        info[i] = (byte)text[i];
                    }

                    using (FileStream fs = File.Create(pathCompressedFile))
                    {
                        fs.Write(info, 0, info.Length);
                    }

                    ZipFile.ExtractToDirectory(pathCompressedFile, pathTemp);
                }
                catch (Exception)
                {
                    throw new ValidationException("Erro ao ler conteúdo do arquivo.");
                }
            }
                // Returns the first file at the top level of the extracted folder, or null when
                // the archive holds none there, for example when it has only subfolders.
                return Directory.EnumerateFiles(pathTemp).FirstOrDefault();
        }

        public static string DescompressionFileText(string text)
        {
            var pathTemp = Path.Combine(Path.GetTempPath(), "TELRAVIK");

            if (Directory.Exists(pathTemp))
                Directory.Delete(pathTemp, true);

            Directory.CreateDirectory(pathTemp);

            var pathCompressedFile = Path.Combine(Path.GetTempPath(), "NIDescompressedFile.zip");

            if (File.Exists(pathCompressedFile))
                File.Delete(pathCompressedFile);

            try
            {
                Byte[] info = new byte[text.Length];

                for (int i = 0; i < info.Length; i++)
                {
                    info[i] = (byte)text[i];
                }

                using (FileStream fs = File.Create(pathCompressedFile))
                {
                    fs.Write(info, 0, info.Length);
                }
            }
            catch (Exception)
            {
                throw new ValidationException("Erro ao ler conteúdo do arquivo.");
            }
            // Only the write step is wrapped, so an invalid archive surfaces here as the
            // extraction exception itself.
            ZipFile.ExtractToDirectory(pathCompressedFile, pathTemp);
            return Directory.EnumerateFiles(pathTemp).FirstOrDefault();
        }


        /// <summary>
        /// Reverses the order of up to quantity bytes in place, starting at position; for example,
        /// 01 02 03 becomes 03 02 01, and a second call restores the file.
        /// </summary>
        public static void ChangeByteOfFile(string fileName, int position, int quantity)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                byte[] info = new byte[quantity];

                fs.Seek(position, SeekOrigin.Begin);

                var countByte = fs.Read(info, 0, quantity);
                // Take(countByte) keeps only the bytes actually read, so near the end of the file
                // fewer bytes are reversed, and past the end nothing is written.
                var newList = info.Take(countByte).Reverse().ToArray();

                fs.Seek(position, SeekOrigin.Begin);

                fs.Write(newList, 0, newList.Length);
            }
        }
    }
}
