/*
 * Keeps the projects info in one JSON file, ProjectInfo.json, in the application folder, plus a
 * static in-memory copy that all four methods share. Get returns the cached copy once it is
 * loaded, and otherwise reads and deserializes the file with enums written as names. Save and
 * Delete update or clear the cache before they touch the file, and ResetProjectsInfo zeroes
 * durations and then goes through Save. Get, Save and Delete each try up to three times, and
 * failures are logged instead of thrown.
 */
using Ralleza.Windows.Models;
using Ralleza.Windows.ApiModels;
using Newtonsoft.Json;
using Serilog;
using System;
using System.IO;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// The helper for work with projects from local storage
    /// </summary>
    public class ProjectService
    {
        /// <summary>
        /// Cached model; null means not yet loaded, deleted, or no file found. A missing file
        /// leaves it null, so every later Get checks the disk again.
        /// </summary>
        static ProjectsInfoModel _stat=null;
        /// <summary>
        /// Get projects fom local storage
        /// </summary>
        /// <returns>ProjectsInfoModel</returns>
        public static ProjectsInfoModel Get()
        {
            var retry = 3;
            while (retry > 0)
            {
                try
                {
                    // A cache hit returns the same object Save was given, so a caller that changes
                    // the returned model changes what every later Get sees.
                    if (_stat != null) return _stat;

                    var infoPath = Path.Combine(IoService.GetApplicationPath(), "ProjectInfo.json");
                    if (!File.Exists(infoPath))
                        return null;

                    // StringEnumConverter matches the one in Save, so enum values round-trip as
                    // names rather than numbers.
                    return _stat = JsonConvert.DeserializeObject<ProjectsInfoModel>(File.ReadAllText(infoPath), new JsonConverter[] { new Newtonsoft.Json.Converters.StringEnumConverter() });
                }
                catch (Exception ex)
                {
                    // After the third failure the loop ends and Get returns null.
                    retry--;
                    Log.Fatal(ex, "unhandled exception");
                }
            }

            return null;
        }

        /// <summary>
        /// Save projects to local storage
        /// </summary>
        /// <param name="model">ProjectsInfoModel</param>
        public static void Save(ProjectsInfoModel model)
        {
            IoService.CkeckFreeSpace();
            var retry = 3;
            while (retry > 0)
            {
                try
                {
                    // The cache is set before the write, so Get returns this model even if all
                    // three writes fail.
                    _stat = model;

                    var infoPath = Path.Combine(IoService.GetApplicationPath(), "ProjectInfo.json");

                    var serializedInfo = JsonConvert.SerializeObject(model, new JsonConverter[] { new Newtonsoft.Json.Converters.StringEnumConverter() });

                    File.WriteAllText(infoPath, serializedInfo);
                    // Ends the loop after one successful write.
                    retry = 0;
                }
                catch (IOException ex)
                {
                    retry--;
                    Log.Error("ProjectService.Save Failed - {Message}", ex.Message);
                }
                catch (Exception ex)
                {
                    retry--;
                    Log.Fatal(ex, "unhandled exception");
                }
            }
        }

        /// <summary>
        /// Zero projects info
        /// </summary>
        /// <param name="model"></param>
        /// <returns>null or ProjectsInfoModel</returns>
        public static ProjectsInfoModel ResetProjectsInfo(ProjectsInfoModel model)
        {
            IoService.CkeckFreeSpace();
            try
            {
                // A null model or a null Projects list returns null and saves nothing.
                if (model?.Projects == null) return null;

                model.Duration = 0;
                foreach (var item in model.Projects)
                {
                    item.Duration = 0;
                    item.DurationWeekly = 0;
                    // A project with null Notes throws here; the catch returns null and skips
                    // Save, but the projects before it stay zeroed in memory.
                    foreach (NoteClientModel noteitem in item.Notes)
                    {
                        noteitem.Duration = 0;
                    }
                }

                // The model is changed in place and the same instance is returned after saving.
                Save(model);
                return model;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "unhandled exception");
                return null;
            }
        }

        /// <summary>
        /// Delete data
        /// </summary>
        public static void Delete()
        {
            var retry = 3;
            while (retry > 0)
            {
                try
                {
                    // The cache is cleared first, so the next Get reads the disk again and returns
                    // null once the file is gone.
                    _stat = null;

                    string infoPath = Path.Combine(IoService.GetApplicationPath(), "ProjectInfo.json");
                    if (File.Exists(infoPath))
                    {
                        File.Delete(infoPath);
                    }
                    retry = 0;
                }
                catch (Exception ex)
                {
                    retry--;
                    Log.Fatal(ex, "unhandled exception");
                }
            }
        }
    }
}
