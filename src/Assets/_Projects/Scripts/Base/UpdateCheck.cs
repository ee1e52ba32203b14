using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Asks the updater program beside the application (Updater.exe) whether a newer version exists:
/// "Updater.exe -check VERSION" exits with 1 when an update is available, 0 when not.
/// "Updater.exe VERSION" runs the update.
/// </summary>
public class UpdateCheck : SingletonBase<UpdateCheck>
{
    public enum UpdateCondition
    {
        NoUpdate,
        UpdateAvailable,
        NotExistUpdator,
    }

    public UpdateCondition UpdateState { get; private set; }

    static string UpdaterPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe"); } }
    static string Version { get { return typeof(UpdateCheck).Assembly.GetName().Version.ToString(); } }

    /// <summary>
    /// A coroutine that polls once per frame until the updater exits.
    /// </summary>
    public IEnumerator CheckUpdate()
    {
        if (!File.Exists(UpdaterPath))
        {
            UpdateState = UpdateCondition.NotExistUpdator;
            yield break;
        }

        Process updater = Process.Start(new ProcessStartInfo(UpdaterPath, "-check " + Version) { UseShellExecute = false, CreateNoWindow = true });
        while (!updater.HasExited)
            yield return null;

        // Every exit code other than 1 counts as NoUpdate.
        UpdateState = updater.ExitCode == 1 ? UpdateCondition.UpdateAvailable : UpdateCondition.NoUpdate;
        updater.Dispose();
    }

    public void ExcuteUpdate()
    {
        // Starts the updater and returns at once, without waiting for it.
        Process.Start(new ProcessStartInfo(UpdaterPath, Version) { UseShellExecute = false });
    }
}
