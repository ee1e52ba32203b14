/*
 * At Awake, each child of the tutorial window except its background is deactivated, stored by name
 * and moved under the stand-by transform, and the window is then closed. OpenByName returns the
 * current page to stand-by and reparents the named page under the window before opening it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITutorial : SingletonBase<UITutorial>
{
    public Window window;
    public Transform standBy;
    public GameObject currentTutorial;

    private Dictionary<string, GameObject> tutorialTable = new Dictionary<string, GameObject>();

    protected override void OnAwake()
    {
        base.OnAwake();

        Transform me = window.CachedTransform;
        GameObject back = window.background.CachedGameObject;
        for (int i = 0; i < me.childCount; ++i)
        {
            GameObject child = me.GetChild(i).gameObject;
            if (child == back)
            {
                continue;
            }
            child.SetActive(false);
            // Child names are the keys, so two children with the same name make Add throw during
            // Awake.
            tutorialTable.Add(child.name, child);
        }
        // Reparenting is done in a second loop so the index-based loop above never sees the child
        // list shrink.
        foreach (var child in tutorialTable.Values)
        {
            child.transform.parent = standBy;
        }
        
        window.Close();
    }

    public void OpenByName(string name)
    {
        if (currentTutorial != null)
        {
            currentTutorial.SetActive(false);
            currentTutorial.transform.parent = standBy;
        }
        // A name that was not a child at Awake makes the indexer throw KeyNotFoundException.
        currentTutorial = tutorialTable[name];
        currentTutorial.transform.parent = window.CachedTransform;
        window.Open();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
