using System;
using ToolBox.Serialization;

/// <summary>
/// Entry point for saving: a save request lets every part store its data and then writes the run
/// file; deleting clears the run save and leaves the base save as it is.
/// </summary>
public class SaveManager
{
    /// <summary>
    /// Raised by RequestSave; each part that keeps run data saves it here.
    /// </summary>
    public static event Action OnSaveRequested;

    private static SaveManager _instance;
    public static SaveManager Instance => _instance ??= new SaveManager();

    private SaveManager()
    {
    }

    public bool HasRunSaveData()
    {
        return DataSerializer.HasData(DataSerializer.SaveType.RUN);
    }

    public static void RequestSave()
    {
        OnSaveRequested?.Invoke();
        SaveRun();
    }

    /// <summary>
    /// Reads the run save back from its file, so later loads see what is on disk.
    /// </summary>
    public static void RequestLoad()
    {
        DataSerializer.ReloadRun();
    }

    public static void RequestDelete()
    {
        DataSerializer.ClearRun();
    }

    public static void SaveBase()
    {
        DataSerializer.Write(DataSerializer.SaveType.BASE);
    }

    public static void SaveRun()
    {
        DataSerializer.Write(DataSerializer.SaveType.RUN);
    }

    /// <summary>
    /// Raised when a save file could not be read and was backed up; the title screen shows the
    /// notice and clears it. Reading the flag makes sure the save files have been checked.
    /// </summary>
    public class SaveFileCorruptionDetector
    {
        private static SaveFileCorruptionDetector _instance;
        public static SaveFileCorruptionDetector Instance => _instance ??= new SaveFileCorruptionDetector();

        private bool _saveFileHasBeenCorrupted;

        public bool SaveFileHasBeenCorrupted
        {
            get
            {
                DataSerializer.EnsureLoaded();
                return _saveFileHasBeenCorrupted;
            }
            set => _saveFileHasBeenCorrupted = value;
        }
    }
}
