/*
 * Prepares the local file system at startup: RunAllTask first removes the updater directory if it
 * exists and then creates every working directory the program uses. Failures during removal are
 * swallowed so that directory creation still runs.
 */
using AIOTV2.Classes.Constants;
using System;
using System.IO;

namespace AIOTV2.Classes
{
    public class StartupExtendedTask
    {
        #region delete

        private static void DeleteAIOTBrokenInstaller()
        {
            string brokenInstallerPath = FilePathConstant.AIOTV2_UPDATER_PATH;

            try
            {
                if (Directory.Exists(brokenInstallerPath))
                {
                    // The recursive delete removes the whole tree, and any error, such as a locked
                    // file, is ignored, which may leave part of the tree behind.
                    Directory.Delete(brokenInstallerPath, true); // Recursively delete
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        private static void CreateDefaultDirectory()
        {
            // CreateDirectory does nothing for an existing directory and creates missing parents,
            // so repeated startups are harmless. Unlike the deletion step, its exceptions are not
            // caught and propagate out of RunAllTask.
            Directory.CreateDirectory(FilePathConstant.DEFAULT_FILE_PATH);
            Directory.CreateDirectory(FilePathConstant.TEXT_FILE_PATH);
            Directory.CreateDirectory(FilePathConstant.IMAGE_FILE_PATH);
            Directory.CreateDirectory(FilePathConstant.CSV_FILE_PATH);
            Directory.CreateDirectory(FilePathConstant.LOG_FILE_PATH);
            Directory.CreateDirectory(FilePathConstant.CLONE_CONFIG_PATH);
            Directory.CreateDirectory(FilePathConstant.NFC_CONFIG_PATH);
            Directory.CreateDirectory(FilePathConstant.PRINTER_CONFIG_PATH);
            Directory.CreateDirectory(FilePathConstant.PRINTER_LOG_PATH);
            Directory.CreateDirectory(FilePathConstant.FIRMWARE_PATH);
            Directory.CreateDirectory(FilePathConstant.GRAPHIC_PROFILE_PATH);
            Directory.CreateDirectory(FilePathConstant.FONT_PROFILE_PATH);
            Directory.CreateDirectory(FilePathConstant.FONT_LOGO_MASTERLIST_PATH);
            Directory.CreateDirectory(FilePathConstant.TEMP_PATH);
            Directory.CreateDirectory(FilePathConstant.APPDATA_ROAMING_DB);
        }



        public static void RunAllTask()
        {
            DeleteAIOTBrokenInstaller();
            CreateDefaultDirectory();
        }
    }
}
