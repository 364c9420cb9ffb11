/*
 * Manages a temporary working folder for one archive. Decompress unpacks the input into it,
 * Compress packs it to a target path, and Clean deletes it, in that order.
 */
using System;
using System.IO;

namespace Briraria.Delo.Utils.Composer.Processors
{
    public class ZipProcessor
    {
        private string InPath { get; set; }
        private string OutPath { get; set; }

        public ZipProcessor(string path)
        {
            InPath = path;
            // A GUID in "N" format gives a fresh folder name of 32 hex digits under the system
            // temp path.
            OutPath = Path.GetTempPath() + Guid.NewGuid().ToString("N");
        }

        public string Decompress()
        {
            if (!Directory.Exists(OutPath))
            {
                Directory.CreateDirectory(OutPath);
            }

            ZipHelper.UncompressZip(OutPath, InPath);
            return OutPath;
        }

        public void Compress(string path)
        {
            ZipHelper.CompressDir(OutPath, path);
        }

        public void Clean()
        {
            // Deletes the folder together with everything in it.
            Directory.Delete(OutPath, true);
        }
    }
}
