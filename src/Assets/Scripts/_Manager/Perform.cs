using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Perform : SingletonBase<Perform>
{
    private static Transform parentTransform;
    static Task fi;

    public Perform() { }

    // Create a queue, every function fired from different threads will be added to queue, 
    // then on Update function queue will be processed and function will be called from threads serially.
    private static Queue<Task> TaskQueue = new Queue<Task>();
    private static System.Object _queueLock = new System.Object();

    // This function will be called from Update. It's checks for actions in Queue and invoke if required.
    protected override void OnUpdate()
    {
        base.OnUpdate();

        lock (_queueLock)
        {
            // Only one task runs per update, so a burst of queued work is spread over several
            // frames.
            if (TaskQueue.Count > 0)
            {
                Task task = TaskQueue.Dequeue();
                // The task runs while the lock is held. A task that queues another re-enters the
                // lock on the same thread, which C# lock allows.
                task();
            }
        }
    }

    // Function to add a new invoking fucntion to Queue
    public static void OnMainThread(Task newTask)
    {
        lock (_queueLock)
        {
            // The queue is capped at 100; further tasks are dropped without notice.
            if (TaskQueue.Count < 100)
            {
                TaskQueue.Enqueue(newTask);
            }
        }
    }

    public void UseThread(Action action)
    {
        OnMainThread(new Task(action));
    }

    public void UseThread()
    {
        OnMainThread(new Task(delegate { }));
    }

}
