/*
 * Runs Windows Forms dialog work on a dedicated background STA thread, which Forms dialogs and the
 * clipboard need. Other code registers named Task objects in taskList and calls Task.OpenDialog.
 * The worker loop polls every task about every 50 ms and runs any pending dialog action on its own
 * thread. Kill stops the loop and ends the whole process.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

public class WinformThread
{
    public class KeyExtensionPair
    {
        public string openKey;
        public string saveKey;
        public string[] extensions;
    }

    public class Task
    {
        public Action onOpenDialog;

        bool _doOpen;
        public void OpenDialog()
        {
            _doOpen = true;
        }
        /// <summary>
        /// The flag is cleared before the action is invoked, so each OpenDialog request runs
        /// onOpenDialog at most once, even if the action throws.
        /// </summary>
        public void Process()
        {
            if(_doOpen)
            {
                _doOpen = false;
                if(onOpenDialog != null)
                {
                    onOpenDialog();
                }
            }

        }
    }

    public Dictionary<string, Task> taskList = new Dictionary<string, Task>();

    bool _isPlayingOpenThread;
    private Thread _dialogThead;
    public void StartDialogThread()
    {
        ThreadStart ts = new ThreadStart( delegate()
        {
            UnityEngine.Debug.Log(Clipboard.GetText());
            UnityEngine.Debug.Log(taskList.Count);
            try
            {
                while(_isPlayingOpenThread)
                {
                    // A task that throws is logged, and the remaining tasks still run in the same
                    // pass.
                    foreach(Task task in taskList.Values)
                    {
                        try
                        {
                            task.Process();
                        }
                        catch(Exception e)
                        {
                            UnityEngine.Debug.LogError(e.ToString());
                        }
                    }
                    Thread.Sleep(50);
                }
            }
            catch(Exception)
            {
            }
        });
        _dialogThead = new Thread(ts);
        _dialogThead.IsBackground = true;
        // The apartment state has to be chosen before Start; it cannot be changed once the thread
        // runs.
        _dialogThead.SetApartmentState(ApartmentState.STA);
        _isPlayingOpenThread = true;
        _dialogThead.Start();
    }

    public void Kill()
    {
        UnityEngine.Debug.Log("Call Kill");

        _isPlayingOpenThread = false;

        if(!PlatformPluginsManager.IsMobile && _dialogThead != null)
        {
            if(_dialogThead.IsAlive)
            {
                _dialogThead.Abort();
            }
            _dialogThead = null;
        }

        // Runs last and terminates the current process, so Kill does not return to its caller.
        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }
}
