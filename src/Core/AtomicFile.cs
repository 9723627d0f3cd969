/*
 * Writes text to a path by first writing a sibling file named path plus ".tmp" as UTF-8 without a
 * byte-order mark, then moving or replacing it into the target.
 */
using System.IO;
using System.Text;

namespace RentaVex.Core
{
    // Escreve num arquivo temporário ao lado e troca pelo definitivo.
    public static class AtomicFile
    {
        public static void WriteAllText(string path, string contents)
        {
            string directory = Path.GetDirectoryName(path);
            // Creates the target folder first; a bare file name has no directory part, so nothing
            // is created.
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);

            string temp = path + ".tmp";
            File.WriteAllText(temp, contents, new UTF8Encoding(false));

            // File.Replace needs an existing destination and File.Move fails when one exists, so
            // the branch picks one.
            if (File.Exists(path))
            {
                File.Replace(temp, path, null);
                return;
            }
            File.Move(temp, path);
        }
    }
}
