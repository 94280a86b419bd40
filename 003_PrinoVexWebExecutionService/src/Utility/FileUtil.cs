/*
 * Renames an existing file to the first unused name of the form name(n).ext in its own folder,
 * which frees the original path.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ExecutionService.Utility
{
    public static class FileUtil
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RenameExistingFile(string FileName)
        {
            int count = 1;

            string fileNameOnly = Path.GetFileNameWithoutExtension(FileName);
            string extension = Path.GetExtension(FileName);
            string path = Path.GetDirectoryName(FileName);
            string newFileName = FileName;

            // The first check is on the original path itself; for a.txt with a(1).txt already
            // taken, the loop tries a(1).txt, then a(2).txt, and stops at the first free name.
            while (File.Exists(newFileName))
            {
                string tempFileName = string.Format("{0}({1})", fileNameOnly, count++);

                newFileName = Path.Combine(path, tempFileName + extension);
            }
            File.Move(FileName, newFileName);
        }
    }
}
