/*
 * Runs save-data migrations by version. CheckAndRunMigrations takes the version being migrated
 * from, keeps every entry of orderedVersionList at or above it, and invokes the matching action
 * from versionActionMap in list order. Every version in the list needs an entry in the map, or the
 * lookup throws a KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using ToolBox.Serialization;
using UnityEngine;

namespace Saving
{
    public static class MigrationManager
    {
        public static Dictionary<Version, Action> versionActionMap = new()
        {
            {new Version(1, 0), DeleteRunDataFromBaseFile}
        };

        public static List<Version> orderedVersionList = new()
        {
            new Version(1, 0)
        };

        public static void CheckAndRunMigrations(Version from)
        {
            //Grab all the versions >= to the version being migrated from
            List<Version> versionsToRun = new();
            for (int i = 0; i < orderedVersionList.Count; i++)
            {
                // CompareTo at or below zero means the listed version is equal to or newer than
                // from. For example, from 0.9 or from 1.0 both select 1.0, so a migration at
                // exactly the stored version still runs, while from 1.1 selects nothing.
                if (from.CompareTo(orderedVersionList[i]) <= 0)
                {
                    versionsToRun.Add(orderedVersionList[i]);
                }
            }
            //run those version-matched actions
            foreach (Version version in versionsToRun)
            {
                Debug.Log($"Found migration {versionActionMap[version].Method.Name} for version {version}");
                versionActionMap[version]();
            }
        }

        /// <summary>
        /// Loads every object in the base save and deletes each non-null one flagged DeleteOnLose,
        /// counting the deletions for the log line.
        /// </summary>
        private static void DeleteRunDataFromBaseFile()
        {
            Debug.Log("Fetching run data in base file for deletion...");
            
            //load everything from the base file
            SaveObjectData[] baseFileData = DataSerializer.FetchAllData<SaveObjectData>(DataSerializer.SaveType.BASE);
            int deletedObjects = 0;
            foreach(SaveObjectData saveData in baseFileData)
            {
                // Entries from the fetch can be null, so they are skipped before the flag is read.
                if (saveData != null && saveData.DeleteOnLose)
                {
                    deletedObjects++;
                    saveData.Delete();
                }
            }
            
            Debug.Log($"Deleted {deletedObjects} objects from the base save file!");
        }
    }
}
