using System;
using System.IO;
using RentaVex.Core;

namespace RentaVex.Features
{
    // Writes the museum-count, museum-missing and museum-all files into a MuseumTracker folder
    // under the BepInEx root, for an OBS "Text (GDI+)" read-from-file source.
    internal static class ObsWriter
    {
        private static bool _errorLogged;

        public static string Folder
        {
            // The folder is read on every call from BepInEx's root path.
            get { return Path.Combine(BepInEx.Paths.BepInExRootPath, "MuseumTracker"); }
        }

        // Returns true when every file has landed, so the caller stops retrying until the next
        // change. Every file is written even when another one fails.
        public static bool Write(MuseumCatalog catalog, MuseumState state, Language lang)
        {
            // folder starts empty so the report still has a value if Folder itself throws.
            string folder = "";
            try
            {
                folder = Folder;
                var files = ObsFiles.Build(catalog, state, lang);
                // The non-short-circuit & makes all three writes run even after one of them fails.
                return WriteOne(folder, ObsFiles.CountFile, files.Count)
                     & WriteOne(folder, ObsFiles.MissingFile, files.Missing)
                     & WriteOne(folder, ObsFiles.AllFile, files.All);
            }
            catch (Exception e)
            {
                ReportOnce(folder, e);
                return false;
            }
        }

        public static void ResetErrors()
        {
            // Called at each new match, so a write failure there is logged again.
            _errorLogged = false;
        }

        private static bool WriteOne(string folder, string fileName, string contents)
        {
            try
            {
                AtomicFile.WriteAllText(Path.Combine(folder, fileName), contents);
                return true;
            }
            catch (Exception e)
            {
                ReportOnce(Path.Combine(folder, fileName), e);
                return false;
            }
        }

        private static void ReportOnce(string path, Exception e)
        {
            // Only the first failure is logged, since a failing write is retried on every refresh.
            if (_errorLogged) return;
            _errorLogged = true;
            Plugin.Log.LogError($"Falha ao gravar os arquivos para o OBS ({path}); o quadro continua " +
                $"funcionando e a gravação é tentada de novo: {e}");
        }
    }
}
