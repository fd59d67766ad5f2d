/*
 * Handles two kinds of uploaded content under the web application's physical root: offline map
 * tiles in Maps\Tiles and company icons in Icons. A tile upload takes two calls with the same file
 * name. UploadFile stores the archive in a temp_<name> folder, and PrepareNewTiles unpacks it (zip
 * or gzip). VerifyBeforePublish then copies each new 256x256 .png tile into a verified_<name>
 * folder. ConfirmUploadFile later moves those tiles into the tiles folder or discards them. The
 * single Instance holds the VerificationErrors list, which is reset on every preparation. SetIcon
 * writes the icon, derives its grayscale and warning-sign variants, and reports their URIs through
 * UpdateIconsImages; ClearIcon reports null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CommonServersLib.Translations;
using Ionic.Zip;
using ZipFile = Ionic.Zip.ZipFile;
using System.Web.Hosting;
using System.Drawing;
using System.Drawing.Imaging;

namespace CommonServersLib
{
    /// <summary>
    /// Manages server maps.
    /// </summary>
    public class MapsManager
    {
        /// <summary>
        /// Backslash-separated; GetTileUri uses it both in a file path and in the URI text, while
        /// GetTilePath first converts it to the platform separator.
        /// </summary>
        private const string TILE_RELATIVE_DIR = @"Maps\Tiles";
        private const string BACKUP_RELATIVE_DIR = @"Maps\Backup";
        /// <summary>
        /// Placeholders are replaced by GetTileUri and GetTilePath; for example zoom 3, x 5, y 2
        /// gives os_5_2_3.png.
        /// </summary>
        private const string TILE_FILE_NAME_FORMAT = "os_{x}_{y}_{zoom}.png";
        private const int TILE_DIMENSION_WIDTH = 256;
        private const int TILE_DIMENSION_HEIGHT = 256;
        private const string TILE_FILE_EXTENTION = ".png";
        /// <summary>
        /// Compared with the raw uploaded byte count, that is, the compressed size; the rejection
        /// message shows 10000KB.
        /// </summary>
        private const int MAX_TILES_FILE_SIZE_IN_BYTES = 10000000; // 10 MB  --> Attention: iOS takes long time to upload a big file through web service-proxy (due to communication timeout)
        /// <summary>
        /// UploadFile checks it with a case-sensitive StartsWith, so "tiles_a.zip" is rejected.
        /// </summary>
        private const string COMPRESSED_FILE_NAME_PREFIX = "TILES_";  //The naming convention of the compressed map tiles files should start with this prefix.
        /// <summary>
        /// Once more than this many errors are collected, verification stops and the upload is
        /// rejected; GetErrorMesage shows at most this many lines.
        /// </summary>
        private const int COMPRESSED_FILE_MAX_ERRORS_ALLOWED = 10;  //Maximum invalidity error messages allowed.
        /// <summary>
        /// Only GetTileUri applies this cap; GetTilePath returns tiles at any zoom level.
        /// </summary>
        private const int MAX_OFFLINE_ZOOM_LEVEL = 8;   //The maximum zoom-level to be available offline (on iPads only).

        //Icons
        private const string IOCN_RELATIVE_DIR = "Icons";
        /// <summary>
        /// 256 * 1000 = 256000 bytes, reported as 256KB in the rejection message.
        /// </summary>
        private const int MAX_ICON_FILE_SIZE_IN_BYTES = 256 * 1000; // 256 KB  --> Attention: iOS takes long time to upload a big file through web service-proxy (due to communication timeout)
        /// <summary>
        /// Resolved relative to the icons folder; OverlayErrorSign rendering fails if this image is
        /// absent.
        /// </summary>
        private const string ICON_WARNING = @"System\exclamation.png";

        /// <summary>
        /// Uses by client/chart-servers/admincloud to update icons list after upload new icon
        /// </summary>
        public Action<Dictionary<int, Uri>> UpdateIconsImages;

        /// <summary>
        /// Write-only switch passed to every LogDebug.Write call in the class.
        /// </summary>
        private bool _isDebugLogEnabled;
        public bool IsDebugLogEnabled { set {
                _isDebugLogEnabled = value;
            } }        
     
        private static MapsManager _instance = null;
        /// <summary>
        /// Created lazily on first read and shared by all callers afterwards, so the verification
        /// error list is shared too.
        /// </summary>
        public static MapsManager Instance
        {
            get
            {
                if (_instance == null)
                { _instance = new MapsManager(); }

                return _instance;
            }
        }

        /// <summary>
        /// Keeps verification error messages.
        /// </summary>
        private List<string> VerificationErrors = new List<string>();

        /// <summary>
        /// Private so that instances come only from Instance.
        /// </summary>
        private MapsManager()
        {            
        }

        /// <summary>
        /// Joins up to COMPRESSED_FILE_MAX_ERRORS_ALLOWED messages, each on a new line after "&gt;
        /// ", and appends "(More...)" when there are more. For example, 12 errors give 10 lines
        /// plus "(More...)", and no errors give an empty string.
        /// </summary>
        private string GetErrorMesage()
        {
            string errMsg = "";
            for (int i = 0; i < Math.Min(COMPRESSED_FILE_MAX_ERRORS_ALLOWED, VerificationErrors.Count); i++)
            { errMsg += Environment.NewLine + "> " + VerificationErrors[i]; }
            if (VerificationErrors.Count > COMPRESSED_FILE_MAX_ERRORS_ALLOWED)
            { errMsg += Environment.NewLine + "(More...)"; }

            return errMsg;            
        }

        /// <summary>
        /// The folder were decompressed and vrerified tiles are kept.
        /// </summary>
        /// <param name="strTargetFolder"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetVerifiedFolder(string strTargetFolder, string fileName)
        {
            // For example, the tiles folder and "TILES_a.zip" give
            // ...\Maps\Tiles\verified_TILES_a.zip. ClearTempMapFolders passes "" and "*" to get
            // the search pattern "verified_*".
            return Path.Combine(strTargetFolder, string.Format("verified_{0}", fileName));
        }

        /// <summary>
        /// The folder were the new tiles file is temporary decompressed 
        /// </summary>
        /// <param name="strTargetFolder"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        private string GetTempFolder(string strTargetFolder, string filename)
        {
            // Same scheme with the prefix "temp_"; ("", "*") yields the pattern "temp_*".
            return Path.Combine(strTargetFolder, string.Format("temp_{0}", filename));
        }

        /// <summary>
        /// The folder were the decompressed and unzipped tiles files reside
        /// </summary>
        /// <returns></returns>
        private string GetTargetFolder()
        {
            // ApplicationPhysicalPath is the ASP.NET application's root folder on disk.
            return Path.Combine(HostingEnvironment.ApplicationPhysicalPath, TILE_RELATIVE_DIR);
        }

        /// <summary>
        /// The folder were the icon files reside
        /// </summary>
        /// <returns></returns>
        private string GetIconsFolder()
        {
            return Path.Combine(HostingEnvironment.ApplicationPhysicalPath, IOCN_RELATIVE_DIR);
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath, and exactly one separator is appended to the
        /// base. This stops a sibling such as ...\Tiles2 from matching ...\Tiles. The comparison
        /// ignores case, and the base folder itself does not count as inside.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The archive already sits in the temp folder. A ".zip" extension (case-sensitive) is
        /// unzipped; any other extension is treated as a single gzip stream. On success the temp
        /// folder is removed, and the joined error text is returned in the reused extention
        /// variable (empty when every file passed). On any failure the archive and temp folder are
        /// removed and the exception is rethrown.
        /// </summary>
        private string PrepareNewTiles(string compressedFileName, string strTempFolder, string strTargetFolder)
        {
            string strExtractFolder = Path.Combine(strTempFolder, compressedFileName);  //The compressed file should already be located in the temp folder
            string strVerifiedFolder = GetVerifiedFolder(strTargetFolder, compressedFileName);
            string extention;

            try
            {                
                FileInfo fi = new FileInfo(strExtractFolder);
                extention = fi.Extension;

                if (extention == ".zip")
                { DecompressZipFile(fi); }
                else 
                { Decompress(fi); }

                // The archive is deleted before verification so that it is not scanned as a tile.
                File.Delete(strExtractFolder);
                // The list is instance state shared across calls, so errors from earlier uploads
                // must not count here.
                VerificationErrors.Clear();
                VerifyBeforePublish(strTempFolder, strTargetFolder, strVerifiedFolder);  //Make sure that all uploaded files are OK
                string errMsg = GetErrorMesage();

                // One to ten errors still succeed; the failing files are simply not copied, and
                // their messages are returned.
                if (VerificationErrors.Count > COMPRESSED_FILE_MAX_ERRORS_ALLOWED)
                {
                    ClearDirectory(strVerifiedFolder);  //Allows a compressed folder with EMPTY tiles
                    Directory.Delete(strVerifiedFolder);

                    throw new InvalidDataException(errMsg);
                }

                ClearDirectory(strTempFolder);  //Clean the temp folder
                // The recursive delete also removes the subfolders that ClearDirectory leaves
                // behind.
                Directory.Delete(strTempFolder, true);
                // The returned text lets the caller show per-file problems before confirming.
                extention = errMsg;
            }
            catch (Exception ex)
            {                
                LogDebug.Write(_isDebugLogEnabled, ex);
                // The verified folder is not touched here; VerifyBeforePublish and the error
                // branch above remove it themselves.
                if (File.Exists(strExtractFolder))
                { File.Delete(strExtractFolder); }
                if (Directory.Exists(strTempFolder))
                {
                    ClearDirectory(strTempFolder);  //Clean the temp folder
                    Directory.Delete(strTempFolder, true);
                }
                
                throw;
            }

            return extention;
        }

        /// <summary>
        /// Moves only the top-level files of the verified folder; VerifyBeforePublish copies tiles
        /// there flat. File.Move throws if a tile of the same name reached the tiles folder after
        /// verification. On failure the verified folder is deleted, and tiles moved before the
        /// error stay published.
        /// </summary>
        private void AddNewTiles(string compressedFileName, string strTargetFolder)
        {
            string strVerifiedFolder = GetVerifiedFolder(strTargetFolder, compressedFileName);

            try
            {                
                DirectoryInfo di = new DirectoryInfo(strVerifiedFolder);
                foreach (var fi in di.GetFiles())
                { 
                    File.Move(fi.FullName, Path.Combine(strTargetFolder, fi.Name));
                }

                ClearDirectory(strVerifiedFolder); //Allows a compressed folder with EMPTY tiles
                Directory.Delete(strVerifiedFolder);
            }
            catch (Exception ex)
            {              
                LogDebug.Write(_isDebugLogEnabled, ex);

                if (Directory.Exists(strVerifiedFolder))
                {
                    ClearDirectory(strVerifiedFolder);
                    Directory.Delete(strVerifiedFolder);
                }
                throw;
            }
        }

        /// <summary>
        /// Discards a prepared upload; does nothing when no verified folder exists for that name.
        /// </summary>
        private void DeleteNewTiles(string compressedFileName, string strTargetFolder)
        {
            string strVerifiedFolder = GetVerifiedFolder(strTargetFolder, compressedFileName);
            if (Directory.Exists(strVerifiedFolder))
            { 
                ClearDirectory(strVerifiedFolder);
                Directory.Delete(strVerifiedFolder);
            }
        }

        /// <summary>
        /// Walks the temp folder recursively and checks each file's extension and pixel size. Files
        /// that pass both checks and have no namesake in the tiles folder are copied flat into the
        /// single verified folder. Two valid files with the same name in different subfolders make
        /// File.Copy throw, which fails the whole upload.
        /// </summary>
        private void VerifyBeforePublish(string strTempFolder, string strTargetFolder, string strVerifiedFolder)  //Make sure that all uploaded files are OK
        {
            try
            {
                if (!Directory.Exists(strVerifiedFolder))
                { Directory.CreateDirectory(strVerifiedFolder); }

                DirectoryInfo di = new DirectoryInfo(strTargetFolder);
                if (di == null)
                { throw new ArgumentNullException(TranslationManager.GetException("Dashboard_CriticalError")); }

                DirectoryInfo dirInf = new DirectoryInfo(strTempFolder);
                foreach (var fi in dirInf.GetFiles())  //If any file in the temp folder does not exist in target folder, move to verified folder. 
                {
                    // Checked before each file, and nested calls return the same way, so work
                    // stops soon after the cap is exceeded.
                    if (VerificationErrors.Count > COMPRESSED_FILE_MAX_ERRORS_ALLOWED)
                    { return; }

                    bool existing = false;
                    // The comparison is case-sensitive, so a ".PNG" file is reported as a bad
                    // extension.
                    if (fi.Extension != TILE_FILE_EXTENTION)
                    {
                        VerificationErrors.Add(string.Format(TranslationManager.GetMessage("Dashoard_BadFileFormatFileExtention"), fi.Name,TILE_FILE_EXTENTION));
                        existing = true;
                    }

                    // Dimensions are read even when the extension check already failed, so one
                    // file can add two errors.
                    Size size = ImageHelper.GetDimensions(fi.FullName);
                    if (size.Height != TILE_DIMENSION_HEIGHT || size.Width != TILE_DIMENSION_WIDTH)
                    {
                        VerificationErrors.Add(string.Format(TranslationManager.GetMessage("Dashoard_BadFileFormatSizeLimit"), fi.Name, TILE_DIMENSION_WIDTH,TILE_DIMENSION_HEIGHT));
                        existing = true;
                    }

                    // A tile already in the tiles folder is skipped silently; existing tiles are
                    // never overwritten and no error is added.
                    if (!existing && !File.Exists(Path.Combine(strTargetFolder, fi.Name)))
                    {   
                        File.Copy(fi.FullName, Path.Combine(strVerifiedFolder, fi.Name));
                    }
                }

                //PROPAGATE SUB FOLDERS
                foreach (var subDir in dirInf.GetDirectories())
                { VerifyBeforePublish(subDir.FullName, strTargetFolder, strVerifiedFolder); }
            }
            catch (Exception ex)
            {               
                // Each recursion level's catch runs in turn. ClearDirectory recreates a folder a
                // deeper level already deleted, so the following Directory.Delete succeeds at
                // every level.
                LogDebug.Write(_isDebugLogEnabled, ex);

                //Clean the destination folder
                ClearDirectory(strVerifiedFolder);
                Directory.Delete(strVerifiedFolder);

                throw;
            }
        }

        /// <summary>
        /// Extracts into the archive's own folder, the temp folder. An entry whose combined path
        /// leaves that folder, for example one with "..\" segments, aborts the whole extraction. So
        /// does an entry whose name matches an existing file, such as the archive itself. Entries
        /// extracted before the failing one remain until the caller cleans the temp folder.
        /// </summary>
        private void DecompressZipFile(FileInfo fi)
        {
            ZipFile target = ZipFile.Read(fi.FullName);
            
            foreach (ZipEntry entry in target)
            {
                if (!IsInsideFolder(fi.DirectoryName, Path.Combine(fi.DirectoryName, entry.FileName)))
                {
                    target.Dispose();
                    throw new InvalidDataException(TranslationManager.GetException("Dashboard_Map_ExtractFailed"));
                }

                if (File.Exists(Path.Combine(fi.DirectoryName, entry.FileName)))
                { throw new InvalidDataException(TranslationManager.GetException("Dashboard_Map_ExtractFailed")); }
                
                entry.Extract(fi.DirectoryName, ExtractExistingFileAction.OverwriteSilently);
            }

            target.Dispose();
        }

        /// <summary>
        /// Writes the decompressed stream next to the archive, with the name minus its last
        /// extension; for example TILES_a.png.gz yields TILES_a.png. A gzip upload therefore holds
        /// a single tile.
        /// </summary>
        private void Decompress(FileInfo fi)
        {
            using (FileStream f_i = fi.OpenRead())
            {
                string currentFileName = fi.FullName;
                using (FileStream f_o = File.Create(currentFileName.Remove(currentFileName.Length - fi.Extension.Length)))
                {
                    using (GZipStream decompress = new GZipStream(f_i, CompressionMode.Decompress))
                    {
                        decompress.CopyTo(f_o);
                    }
                }
            }
        }

        /// <summary>
        /// A missing folder is created empty. Otherwise files are deleted, in every subfolder when
        /// recursive is true and only at the top level when it is false. Subfolders themselves are
        /// always kept, so callers delete them afterwards.
        /// </summary>
        private void ClearDirectory(string targetFolder, bool recursive=true)
        {
            DirectoryInfo di = new DirectoryInfo(targetFolder);
            if (!di.Exists)  //If the folder does not exist, create it.
            { 
                Directory.CreateDirectory(targetFolder);
                return;
            }

            if (recursive)
            {
                foreach (DirectoryInfo subDi in di.GetDirectories())
                { ClearDirectory(subDi.FullName, recursive); }
            }

            foreach (FileInfo fi in di.GetFiles())
            { fi.Delete(); }
        }

        /// <summary>
        /// Gets a map-tile URI
        /// </summary>
        /// <param name="zoomLevel"></param>
        /// <param name="tilePositionX"></param>
        /// <param name="tilePositionY"></param>
        /// <returns></returns>
        public Uri GetTileUri(int zoomLevel, int tilePositionX, int tilePositionY)
        {
            // Tiles above MAX_OFFLINE_ZOOM_LEVEL are never offered, even if they are stored.
            if (zoomLevel > MAX_OFFLINE_ZOOM_LEVEL)
            { return null; }  //iOS can not render maps in high zoom-level, it takes long time to update them.

            string strFilePath = TILE_FILE_NAME_FORMAT.Replace("{zoom}", zoomLevel.ToString(CultureInfo.InvariantCulture));
            strFilePath = strFilePath.Replace("{x}", tilePositionX.ToString(CultureInfo.InvariantCulture));
            strFilePath = strFilePath.Replace("{y}", tilePositionY.ToString(CultureInfo.InvariantCulture));

            // Returns a relative URI made of the tile directory and file name, and only when the
            // tile exists on disk; otherwise null.
            if (File.Exists(Path.Combine(HostingEnvironment.ApplicationPhysicalPath, TILE_RELATIVE_DIR, strFilePath)))
            {                
                return new Uri(string.Format("{0}/{1}", TILE_RELATIVE_DIR,strFilePath), UriKind.RelativeOrAbsolute);
            }

            return null;            
        }

        /// <summary>
        /// Gets the file path of a stored map tile, or null when the tile is not stored.
        /// </summary>
        public static string GetTilePath(int zoomLevel, int tilePositionX, int tilePositionY)
        {
            string strFilePath = TILE_FILE_NAME_FORMAT.Replace("{zoom}", zoomLevel.ToString(CultureInfo.InvariantCulture));
            strFilePath = strFilePath.Replace("{x}", tilePositionX.ToString(CultureInfo.InvariantCulture));
            strFilePath = strFilePath.Replace("{y}", tilePositionY.ToString(CultureInfo.InvariantCulture));

            // Converting the backslashes keeps the path usable where the separator is not a
            // backslash.
            string tilePath = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, TILE_RELATIVE_DIR.Replace('\\', Path.DirectorySeparatorChar), strFilePath);
            return File.Exists(tilePath) ? tilePath : null;
        }

        /// <summary>
        /// Uploads a compressed map-tiles file and prepares its tiles for publishing.
        /// </summary>
        public string UploadFile(string fileName, byte[] binaryBuffer)
        {
            // Checked before anything touches the disk.
            if ( binaryBuffer.Length>MAX_TILES_FILE_SIZE_IN_BYTES)
            { throw new InvalidOperationException(string.Format("{0} ({1}KB)",TranslationManager.GetException("Dashboard_Map_ExceedsLimit"), MAX_TILES_FILE_SIZE_IN_BYTES/1000)); }

            if (!fileName.StartsWith(COMPRESSED_FILE_NAME_PREFIX))
            { throw new InvalidOperationException(TranslationManager.GetException("Dashboard_Map_BadFileFormat")); }

            string strTempFolder = GetTempFolder(GetTargetFolder(), fileName);
            string filePath = Path.Combine(strTempFolder, fileName);
            // Rejects names whose combined paths escape the tiles folder or the temp folder, such
            // as names with ".." segments.
            if (!IsInsideFolder(GetTargetFolder(), strTempFolder) || !IsInsideFolder(strTempFolder, filePath))
            { throw new InvalidOperationException(TranslationManager.GetException("Dashboard_Map_BadFileFormat")); }

            if (!Directory.Exists(strTempFolder))
            { Directory.CreateDirectory(strTempFolder); }
            // A file of the same name is already being prepared, or was left in its temp folder.
            if (File.Exists(filePath))
            { throw new InvalidOperationException(TranslationManager.GetException("Dashboard_Map_FileIsUploaded")); }

            //Write temporary the file to a temp folder, if it is a valid file it will be published
            using (FileStream writeStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // Copies the buffer in blocks of 65000 bytes; for example, 150000 bytes are
                // written as 65000, 65000 and 20000. An empty buffer produces an empty file.
                byte[] data = binaryBuffer;
                byte[] buffer = new byte[65000];
                int nbytes = 0;
                while (nbytes < data.Length)
                {
                    int nbytesToCopy = Math.Min(buffer.Length, data.Length - nbytes);
                    Buffer.BlockCopy(data, nbytes, buffer, 0, nbytesToCopy);
                    nbytes += nbytesToCopy;
                    writeStream.Write(buffer, 0, nbytesToCopy);
                }

                writeStream.Close();
            }

            string strTargetFolder = GetTargetFolder();            
            // Exceptions from preparation propagate; on success the caller receives the
            // verification messages and must then call ConfirmUploadFile.
            return PrepareNewTiles(fileName, strTempFolder, strTargetFolder); //Make sure the new file meet the requirements, and if so move it to the tiles folder
        }

        /// <summary>
        /// Second step of a tile upload: requestfilename must equal the fileName given to
        /// UploadFile so that the same verified folder is found.
        /// </summary>
        public void ConfirmUploadFile(string requestfilename, bool confirmed)
        {
            string strTargetFolder = GetTargetFolder();
            // Rejects names whose verified folder would fall outside the tiles folder.
            if (!IsInsideFolder(strTargetFolder, GetVerifiedFolder(strTargetFolder, requestfilename)))
            { throw new InvalidOperationException(TranslationManager.GetException("Dashboard_Map_BadFileFormat")); }

            if (confirmed)
            { AddNewTiles(requestfilename, strTargetFolder); }
            else 
            { DeleteNewTiles(requestfilename, strTargetFolder); }
        }

        /// <summary>
        /// Restores all original map-tiles.
        /// </summary>
        public void RestoreMaps()
        {
            // Requires Maps\Backup to exist and throws before anything is deleted if it does not.
            string strBackupFolder = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, BACKUP_RELATIVE_DIR);
            if (!Directory.Exists(strBackupFolder))
            { throw new InvalidProgramException(TranslationManager.GetException("Dashboard_CriticalError")); }

            string targetFolder = GetTargetFolder();

            // Tile files are deleted, including files inside leftover temp or verified folders;
            // the folders themselves remain.
            ClearDirectory(targetFolder);

            DirectoryInfo di = new DirectoryInfo(strBackupFolder);
            // Only top-level backup files are copied, and CopyTo does not overwrite, so the target
            // must already be empty of those names.
            foreach (FileInfo fi in di.GetFiles())
            { fi.CopyTo(Path.Combine(targetFolder, fi.Name)); }            
        }

        /// <summary>
        /// Removes the temp-files from the maps folder.
        /// </summary>
        public void ClearTempMapFolders()
        {
            try
            {   // verified folder and temp folder
                DirectoryInfo mapFolder = new DirectoryInfo(GetTargetFolder());
                // Matches only folders directly under the tiles folder whose names start with
                // "verified_".
                var verifiedFolders = mapFolder.GetDirectories(GetVerifiedFolder("","*"));
                foreach (var dir in verifiedFolders)
                {
                    ClearDirectory(dir.FullName);
                    // Non-recursive delete: it needs the folder to be empty of files and
                    // subfolders.
                    dir.Delete();
                }

                var tempFolders = mapFolder.GetDirectories(GetTempFolder("", "*"));
                foreach (var dir in tempFolders)
                {
                    ClearDirectory(dir.FullName);
                    dir.Delete();
                }
            }
            catch (Exception ex)
            {               
                LogDebug.Write(_isDebugLogEnabled, ex);                
                throw;
            }
        }

        private static bool IsImageExtension(string extension)
        {
            // GDI+ decoders list extensions as semicolon-separated patterns such as "*.BMP;*.DIB".
            // For example, "png" becomes "*.PNG" and matches the PNG decoder, case-insensitively.
            string pattern = "*." + extension.ToUpperInvariant();
            return ImageCodecInfo.GetImageDecoders().Any(codec => codec.FilenameExtension != null && codec.FilenameExtension.Split(';').Any(ext => ext.Trim().ToUpperInvariant() == pattern));
        }

        /// <summary>
        /// For example, Normal and "png" give companyIcon.png, while Grayscale gives
        /// companyIconGrayscale.png using the enum member name.
        /// </summary>
        private string GetIconName(IconMode mode, string fileExtention)
        {
            if (mode == IconMode.Normal)            
                return string.Format("companyIcon.{0}", fileExtention);
            
            return string.Format("companyIcon{0}.{1}", mode.ToString(), fileExtention);
        }

        /// <summary>
        /// renders 3 options of the company icons:
        /// 1   Normal (Picture doesn't change)
        /// 2   Grayscale (image turns to gray)
        /// 3   OverlayErrorSign (exclamation mark is added inside image)
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="binaryBuffer"></param>
        /// <returns></returns>
        public Dictionary<int, Uri> SetIcon(string fileName, byte[] binaryBuffer)
        {
            // Stays null until the target name is known, so the catch deletes only the file this
            // call writes.
            string filePath = null;
            try
            {
                if (binaryBuffer.Length > MAX_ICON_FILE_SIZE_IN_BYTES)
                { throw new InvalidOperationException(string.Format("{0} ({1}KB)", TranslationManager.GetException("Dashboard_Map_ExceedsLimit"), MAX_ICON_FILE_SIZE_IN_BYTES / 1000)); }

                // 1 ----- building target path
                string strTargetFolder = GetIconsFolder();

                if (!Directory.Exists(strTargetFolder))
                { Directory.CreateDirectory(strTargetFolder); }
                
                // 2 ----- prepare file name
                string[] splitName = fileName.Split('.');
                // The text after the last dot must be a decodable image extension; for example
                // "logo.final.png" yields "png", and "logo" is rejected.
                if (splitName.Count() < 2 || !IsImageExtension(splitName[splitName.Count() - 1]))
                { throw new InvalidOperationException(TranslationManager.GetException("Dashboard_Map_BadFileFormat")); }
                string icon_file_name = GetIconName(IconMode.Normal, splitName[splitName.Count() - 1]);

                // 3 ---- prepare target path, delete if exists
                filePath = Path.Combine(strTargetFolder, icon_file_name);
                // Replaces a previous icon with the same extension; icons saved under other
                // extensions stay in the folder.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                
                // 4 ----- write file in target path
                using (FileStream writeStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    byte[] data = binaryBuffer;
                    byte[] buffer = new byte[65000];
                    int nbytes = 0;
                    while (nbytes < data.Length)
                    {
                        int nbytesToCopy = Math.Min(buffer.Length, data.Length - nbytes);
                        Buffer.BlockCopy(data, nbytes, buffer, 0, nbytesToCopy);
                        nbytes += nbytesToCopy;
                        writeStream.Write(buffer, 0, nbytesToCopy);
                    }

                    writeStream.Close();
                }
                               
                // 5 ----- create all modes of icon 
                Dictionary<int, Uri> modes = new Dictionary<int, Uri>();

                // Keys are the integer enum values; a value is null when MaskIcon could not
                // produce that variant.
                modes[(int)IconMode.Normal] = MaskIcon(IconMode.Normal, icon_file_name);
                modes[(int)IconMode.Grayscale] = MaskIcon(IconMode.Grayscale, icon_file_name);
                modes[(int)IconMode.OverlayErrorSign] = MaskIcon(IconMode.OverlayErrorSign, icon_file_name);

                // Subscribers hear about the new icons only when all three variants were processed
                // without an exception.
                if (UpdateIconsImages != null)
                { 
                    UpdateIconsImages(modes); 
                }
                return modes;
            }
            catch (Exception)
            {               
                // Every failure, including size and format rejections, becomes one generic
                // exception. Variant files written before the failure are left in place.
                if (filePath != null && File.Exists(filePath))
                { File.Delete(filePath); }
                throw new InvalidOperationException(TranslationManager.GetException("Dashboard_OperationFailed"));
            }
        }

        /// <summary>
        /// Returns null when the name is null or the icon folder or source file is missing. Normal
        /// writes nothing and only builds a URI. The other two modes write a PNG-encoded file named
        /// companyIcon&lt;Mode&gt;.&lt;ext&gt;, whatever the source extension. Each URI carries the
        /// current UTC time in its query, so it differs between calls.
        /// </summary>
        private Uri MaskIcon(IconMode mode, string iconFileName)
        {
            if (iconFileName == null)
            { return null; }

            if (!Directory.Exists(GetIconsFolder()))
            { return null; }

            string srcFilePath = Path.Combine(GetIconsFolder(), iconFileName);
            if (!File.Exists(srcFilePath))
            { return null; }

            string[] splitName = iconFileName.Split('.');
            if (splitName.Count() < 2)
            { throw new InvalidOperationException(TranslationManager.GetException("Dashboard_Map_BadFileFormat")); }
            string destFilePath = Path.Combine(GetIconsFolder(), GetIconName(mode, splitName[splitName.Count() - 1]));

            switch (mode)
            {
                case IconMode.Normal:
                    return new Uri(string.Format("{0}/{1}?TimeStamp=[{2}]?", IOCN_RELATIVE_DIR, GetIconName(mode, splitName[splitName.Count() - 1]), DateTime.UtcNow), UriKind.RelativeOrAbsolute);
                case IconMode.Grayscale:
                    // The old variant is deleted first so that Save writes a fresh file.
                    if (File.Exists(destFilePath))
                    { File.Delete(destFilePath); }
                    using (Bitmap original = new Bitmap(srcFilePath))
                    {
                        //create a grayscale version of the image
                        Bitmap grayscale = ImageHelper.MakeGrayscale(original);
                        if (grayscale == null)
                        { return null; }

                        // save the grayscale image as a PNG
                        grayscale.Save(destFilePath, ImageFormat.Png);
                    }
                    return new Uri(string.Format("{0}/{1}?TimeStamp=[{2}]?", IOCN_RELATIVE_DIR, GetIconName(mode, splitName[splitName.Count() - 1]), DateTime.UtcNow), UriKind.RelativeOrAbsolute);
                case IconMode.OverlayErrorSign:
                    if (File.Exists(destFilePath))
                    { File.Delete(destFilePath); }
                    // The source bitmap is disposed when the block ends; on a null result the
                    // method returns before saving anything.
                    using (Bitmap original = new Bitmap(srcFilePath))
                    {
                        // Loaded from System\exclamation.png inside the icons folder; a missing
                        // file throws, which SetIcon turns into a failure.
                        Bitmap warning = new Bitmap(Path.Combine(GetIconsFolder(), ICON_WARNING));
                        Bitmap imageWithWarningSign = ImageHelper.OverlayBitmaps(original, warning);
                        warning.Dispose();
                        if (imageWithWarningSign == null)
                        { return null; }

                        // save the image with the warning sign as a PNG
                        imageWithWarningSign.Save(destFilePath, ImageFormat.Png);
                    }
                    return new Uri(string.Format("{0}/{1}?TimeStamp=[{2}]?", IOCN_RELATIVE_DIR, GetIconName(mode, splitName[splitName.Count() - 1]), DateTime.UtcNow), UriKind.RelativeOrAbsolute);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Deletes only the top-level icon files, so the System subfolder with the warning image
        /// survives. Subscribers receive null both after success and before a failure is rethrown.
        /// They receive nothing when the icon folder does not exist.
        /// </summary>
        public void ClearIcon()
        {
            string strIconFolder = GetIconsFolder();
            if (!Directory.Exists(strIconFolder))
            { return; }

            try
            {
                ClearDirectory(strIconFolder, recursive: false);                
            }
            catch(Exception ex)
            {
                LogDebug.Write(_isDebugLogEnabled, ex);
                if (UpdateIconsImages != null)
                { UpdateIconsImages(null); }
                throw;
            }

            if (UpdateIconsImages != null)            
            { UpdateIconsImages(null); }
        }
    }
}
