/*
 * Keeps drawing template files in a per-user application-data folder split into category
 * subfolders, and finds them again from paths that may be absolute, relative or stale.
 * ResolveTemplatePath walks a fixed list of locations and falls back to the input path.
 * StoreTemplateFile resolves first, then copies the file into its category folder under a
 * model-prefixed name and marks it read-only. AutoMigrateDesignLogic sends every model and
 * hardware entry of the design settings through that resolve-and-store path and rewrites their
 * DwgFilePath values. The directory helpers create folders on demand and ignore creation failures.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace SmartDoorManagementSystem.Services
{
    public static class TemplateStorageService
    {
        /// <summary>
        /// Serializes StoreTemplateFile so two callers never interleave the unlock, copy and
        /// read-only steps on the same destination file.
        /// </summary>
        private static readonly object _syncLock = new object();

        /// <summary>
        /// Rebuilt on every call from the roaming application-data folder; callers get the path
        /// even when creation failed, so it may not exist.
        /// </summary>
        public static string GetTemplatesBaseDirectory()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string baseDir = Path.Combine(appDataPath, "SmartDoorManagement", "Templates");
            
            if (!Directory.Exists(baseDir))
            {
                // Creation failures are swallowed; later File.Exists and Directory.Exists checks
                // simply fail for a missing folder.
                try { Directory.CreateDirectory(baseDir); } catch { }
            }
            return baseDir;
        }

        /// <summary>
        /// Null or empty becomes "General"; "Doors/Steel" becomes "Doors_Steel". A name of only
        /// spaces trims to empty, and Path.Combine then yields the base folder itself.
        /// </summary>
        public static string GetCategoryDirectory(string category)
        {
            if (string.IsNullOrEmpty(category)) category = "General";
            
            // Limit the category to a normal, safe folder name
            string safeCategory = Regex.Replace(category, @"[\\/:*?""<>|]", "_").Trim();
            
            // GetTemplatesBaseDirectory runs first, so the base folder is created before its
            // category subfolder.
            string catDir = Path.Combine(GetTemplatesBaseDirectory(), safeCategory);
            if (!Directory.Exists(catDir))
            {
                try { Directory.CreateDirectory(catDir); } catch { }
            }
            return catDir;
        }

        /// <summary>
        /// Returns null only for an empty source; when the file cannot be resolved or the copy
        /// throws, the original sourceFilePath comes back unchanged, so callers must check the
        /// result rather than expect an exception.
        /// </summary>
        public static string StoreTemplateFile(string sourceFilePath, string category, string modelIdentifier)
        {
            if (string.IsNullOrEmpty(sourceFilePath))
                return null;

            // Resolve relative paths first
            string resolvedPath = ResolveTemplatePath(sourceFilePath);
            // ResolveTemplatePath returns its input when nothing matches, hence the extra
            // existence check here.
            if (string.IsNullOrEmpty(resolvedPath) || !File.Exists(resolvedPath))
                return sourceFilePath;

            // The sanitizing, naming and copying below all run under the lock.
            lock (_syncLock)
            {
                try
                {
                    string destCatDir = GetCategoryDirectory(category);
                    string originalFileName = Path.GetFileName(resolvedPath);
                    string ext = Path.GetExtension(originalFileName);
                    // The fallback extension is used only when a long name is truncated.
                    if (string.IsNullOrEmpty(ext))
                        ext = ".dxf";

                    // Ensure model identifier is safe and non-empty
                    string safeModelId = Regex.Replace(modelIdentifier ?? "", @"[\\/:*?""<>|\s]+", "_").Trim('_');
                    // Runs of invalid characters or whitespace become one underscore and edge
                    // underscores are trimmed: "Model A/1" becomes "Model_A_1".
                    string nameBase = Path.GetFileNameWithoutExtension(originalFileName);
                    
                    // If model identifier is empty, or if original filename already includes the model ID
                    string finalFileName;
                    // The prefix is skipped when the name already contains the id, ignoring case:
                    // id "Model_A_1" keeps "model_a_1_front.dxf", but turns "front.dxf" into
                    // "Model_A_1_front.dxf".
                    if (string.IsNullOrEmpty(safeModelId))
                    {
                        finalFileName = originalFileName;
                    }
                    else if (nameBase.IndexOf(safeModelId, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        finalFileName = originalFileName;
                    }
                    else
                    {
                        finalFileName = safeModelId + "_" + originalFileName;
                    }

                    // Ensure file name doesn't exceed OS limits by truncating if necessary
                    if (finalFileName.Length > 100)
                    {
                        // Keeps the first 95 characters and appends the extension, so a
                        // 120-character "x…x.dxf" becomes 99 characters ending in ".dxf".
                        finalFileName = finalFileName.Substring(0, 95) + ext;
                    }

                    // Identical names from different sources map to the same path; the later copy
                    // overwrites the earlier.
                    string destFilePath = Path.Combine(destCatDir, finalFileName);

                    // If source and destination are identical, just return destination
                    if (string.Equals(Path.GetFullPath(resolvedPath), Path.GetFullPath(destFilePath), StringComparison.OrdinalIgnoreCase))
                    {
                        // The file already sits at its stored place, so it is only re-marked
                        // read-only and never copied onto itself.
                        try { File.SetAttributes(destFilePath, FileAttributes.ReadOnly); } catch { }
                        return destFilePath;
                    }

                    // Unlock destination if it exists and is read-only
                    if (File.Exists(destFilePath))
                    {
                        // File.Copy with overwrite throws on a read-only target, so the attributes
                        // are reset first; Normal clears every other attribute too.
                        try { File.SetAttributes(destFilePath, FileAttributes.Normal); } catch { }
                    }

                    // Copy the file to the safe location
                    File.Copy(resolvedPath, destFilePath, overwrite: true);

                    // Immediately set destination to read-only to prevent editing/moving
                    try { File.SetAttributes(destFilePath, FileAttributes.ReadOnly); } catch { }

                    return destFilePath;
                }
                catch (Exception ex)
                {
                    // Any failure from the copy or path calls ends here and hands back the
                    // caller's original path.
                    System.Diagnostics.Trace.WriteLine("Error storing template file: " + ex.Message);
                    return sourceFilePath;
                }
            }
        }

        /// <summary>
        /// Resolves a given path (absolute or relative) to an existing physical template file.
        /// Checks:
        /// 1. Absolute/Full Path
        /// 2. Under %APPDATA%\SmartDoorManagement\[relative path]
        /// 3. Under %APPDATA%\SmartDoorManagement\Templates\[relative path]
        /// 4. Search filename in %APPDATA%\SmartDoorManagement\Templates\ recursively
        /// 5. Application startup folder Templates\[filename], then recursively
        /// 6. %ProgramData%\SmartDoorManagement\Templates\ recursively
        /// </summary>
        public static string ResolveTemplatePath(string path)
        {
            // Searches run in the order the summary lists, and the first hit wins.
            if (string.IsNullOrEmpty(path))
                return null;

            // Absolute paths and paths relative to the current directory are accepted as they are.
            if (File.Exists(path))
                return path;

            try
            {
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string baseSmartDoor = Path.Combine(appDataPath, "SmartDoorManagement");
                // When path is absolute, Path.Combine returns it unchanged, so these checks only
                // add something for relative paths.
                string appDataCheckBase = Path.Combine(baseSmartDoor, path);
                if (File.Exists(appDataCheckBase))
                    return appDataCheckBase;

                string templatesBase = GetTemplatesBaseDirectory();
                string candidateInAppData = Path.Combine(templatesBase, path);
                if (File.Exists(candidateInAppData))
                    return candidateInAppData;

                // From here on only the bare file name is matched, so a template moved to another
                // category folder is still found.
                string fileName = Path.GetFileName(path);
                if (!string.IsNullOrEmpty(fileName) && Directory.Exists(templatesBase))
                {
                    // Recursive search returns every match; the first one returned is used when
                    // the same name exists in several category folders.
                    var found = Directory.GetFiles(templatesBase, fileName, SearchOption.AllDirectories);
                    if (found != null && found.Length > 0)
                        return found[0];
                }

                // The folder next to the running executable is tried directly before its
                // subfolders are searched.
                string exeDir = AppDomain.CurrentDomain.BaseDirectory;
                string localDev = Path.Combine(exeDir, "Templates");
                if (Directory.Exists(localDev))
                {
                    string candidateLocal = Path.Combine(localDev, fileName);
                    if (File.Exists(candidateLocal))
                        return candidateLocal;

                    var foundLocal = Directory.GetFiles(localDev, fileName, SearchOption.AllDirectories);
                    if (foundLocal != null && foundLocal.Length > 0)
                        return foundLocal[0];
                }

                // The machine-wide folder is searched by file name only, with no direct-path
                // check.
                string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string commonBase = Path.Combine(commonAppData, "SmartDoorManagement", "Templates");
                if (Directory.Exists(commonBase))
                {
                    var foundCommon = Directory.GetFiles(commonBase, fileName, SearchOption.AllDirectories);
                    if (foundCommon != null && foundCommon.Length > 0)
                        return foundCommon[0];
                }
            }
            catch { }

            // Reached when nothing matched or any search step threw; the input comes back
            // unchanged, so callers check File.Exists themselves.
            return path;
        }

        /// <summary>
        /// Scans TestRunner Design Logic settings and automatically moves
        /// any custom local/external template DXF files into %APPDATA%\SmartDoorManagement\Templates\[Category]\.
        /// </summary>
        public static bool AutoMigrateDesignLogic(TestRunner.DesignLogicSettings settings, string dbFolder)
        {
            // A null settings object counts as nothing changed.
            if (settings == null)
                return false;

            bool modified = false;
            // Full-path form of the base folder, used as a case-insensitive prefix to tell which
            // files already live in the template store.
            string templatesBase = Path.GetFullPath(GetTemplatesBaseDirectory());

            // The lambda captures modified, so any model it rewrites flips the method's result.
            Action<TestRunner.DoorModelDesign, string> storeModel = (model, category) =>
            {
                if (model == null || string.IsNullOrEmpty(model.DwgFilePath))
                    return;

                string resolved = ResolveTemplatePath(model.DwgFilePath);
                if (!string.IsNullOrEmpty(resolved) && File.Exists(resolved))
                {
                    string fullResolved = Path.GetFullPath(resolved);
                    if (!fullResolved.StartsWith(templatesBase, StringComparison.OrdinalIgnoreCase))
                    {
                        // ModelName is the file-name prefix, with Id as fallback when it is null.
                        string stored = StoreTemplateFile(fullResolved, category, model.ModelName ?? model.Id);
                        // When the copy fails, StoreTemplateFile returns fullResolved, which also
                        // exists, so the entry is then rewritten to the resolved source path.
                        if (!string.IsNullOrEmpty(stored) && File.Exists(stored))
                        {
                            model.DwgFilePath = stored;
                            modified = true;
                        }
                    }
                    else
                    {
                        // Mark read-only for safety
                        try { File.SetAttributes(fullResolved, FileAttributes.ReadOnly); } catch { }
                        // Stored files are left in place; the setting is rewritten only when its
                        // text differs ordinally, which includes a change in letter case.
                        if (model.DwgFilePath != fullResolved)
                        {
                            model.DwgFilePath = fullResolved;
                            modified = true;
                        }
                    }
                }
            };

            // Each collection goes to its own fixed category folder; null collections and null
            // entries are skipped.
            if (settings.DoorModels != null)
            {
                foreach (var m in settings.DoorModels)
                    storeModel(m, "DoorModels");
            }
            if (settings.VisionPanelModels != null)
            {
                foreach (var m in settings.VisionPanelModels)
                    storeModel(m, "VisionPanels");
            }
            if (settings.TransomModels != null)
            {
                foreach (var m in settings.TransomModels)
                    storeModel(m, "Transoms");
            }
            if (settings.ShopDrawingModels != null)
            {
                foreach (var m in settings.ShopDrawingModels)
                    storeModel(m, "ShopDrawing");
            }
            if (settings.HardwareModels != null)
            {
                foreach (var hw in settings.HardwareModels)
                {
                    if (hw == null || string.IsNullOrEmpty(hw.DwgFilePath))
                        continue;

                    string resolved = ResolveTemplatePath(hw.DwgFilePath);
                    if (!string.IsNullOrEmpty(resolved) && File.Exists(resolved))
                    {
                        string fullResolved = Path.GetFullPath(resolved);
                        if (!fullResolved.StartsWith(templatesBase, StringComparison.OrdinalIgnoreCase))
                        {
                            // Hardware always goes to the "Hardware" folder, and the parts form
                            // the file-name prefix: Category "Hinge", null Brand, ModelName "H1"
                            // gives "Hinge__H1"; all null gives "__Hardware", trimmed to
                            // "Hardware".
                            string category = (hw.Category ?? "") + "_" + (hw.Brand ?? "") + "_" + (hw.ModelName ?? hw.Id ?? "Hardware");
                            string stored = StoreTemplateFile(fullResolved, "Hardware", category);
                            if (!string.IsNullOrEmpty(stored) && File.Exists(stored))
                            {
                                hw.DwgFilePath = stored;
                                modified = true;
                            }
                        }
                        else
                        {
                            try { File.SetAttributes(fullResolved, FileAttributes.ReadOnly); } catch { }
                            if (hw.DwgFilePath != fullResolved)
                            {
                                hw.DwgFilePath = fullResolved;
                                modified = true;
                            }
                        }
                    }
                }
            }

            // True only when at least one DwgFilePath was rewritten.
            return modified;
        }

        /// <summary>
        /// Does nothing when the folder does not exist or Explorer cannot start.
        /// </summary>
        public static void OpenTemplatesFolder()
        {
            try
            {
                string path = GetTemplatesBaseDirectory();
                if (Directory.Exists(path))
                {
                    // The path is quoted so folders with spaces reach Explorer as one argument.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "explorer.exe",
                        Arguments = "\"" + path + "\"",
                        UseShellExecute = true
                    });
                }
            }
            catch { }
        }
    }
}
