/*
 * Singleton base that also runs in edit mode and carries a refresh flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public abstract class DataBase<T> : SingletonBase<T> where T : SingletonBase<T>
{
    public bool refresh = false;
}
