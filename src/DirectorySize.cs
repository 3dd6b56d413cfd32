/*
 * Totals the byte lengths of the files in a directory, recursing into subdirectories when asked; a
 * directory or file that cannot be listed or read adds nothing instead of throwing.
 */
namespace VeldeFen
{
    using System.IO;

    internal class DirectorySize
    {
        public static long GetDirectorySize(string path, bool includeSubDirectories)
        {
            long size = 0;
            if (includeSubDirectories)
            {
                try
                {
                    var subdirs = Directory.GetDirectories(path);
                    foreach (var d in subdirs)
                    {
                        // The flag is passed down, so a true call walks the whole tree; for
                        // example, 100 bytes here plus 50 in a subfolder gives 150.
                        size += GetDirectorySize(d, includeSubDirectories);
                    }
                }
                catch 
                { 
                
                }
            }
            
            try
            {
                // Only files directly in path are counted here; a failure partway keeps the sizes
                // already summed.
                var files = Directory.GetFiles(path);
                foreach (var f in files)
                {
                    var fi = new FileInfo(f);
                    size += fi.Length;
                }
            }
            catch 
            { 
            
            }
            return size ;
        }
    }
}
