/*
 * Commander subclass whose command sends a named Unity message, either to one target object or to
 * that object and every active transform beneath it.
 */
using UnityEngine;

public class ObjectCommander : Commander
{
    [SerializeField] private GameObject _target;
    [SerializeField] private bool       _includeChildren;
    [SerializeField] private string     targetTag =string.Empty;
    [SerializeField] private string     _functionName = string.Empty;

    [SerializeField] private object     _param;

    protected override void _Command()
    {
        if (string.IsNullOrEmpty(_functionName)) 
            return;
        // Without an assigned target, the first object tagged targetTag is looked up and kept in
        // _target, so once found it is not searched for again.
        if (_target == null)
            _target = GameObject.FindGameObjectWithTag(targetTag);
        if (_includeChildren)
        {
            var transforms = _target.GetComponentsInChildren<Transform>();
            for (var i = 0; i < transforms.Length; i++)
            {
                var child = transforms[i];
                // With no _param, the sender's own GameObject goes as the argument;
                // DontRequireReceiver lets objects without that method be passed over silently.
                if (_param != null)
                    child.SendMessage(_functionName, _param, SendMessageOptions.DontRequireReceiver);
                else
                    child.SendMessage(_functionName, CachedGameObject, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            if (_param != null)
                _target.SendMessage(_functionName, _param, SendMessageOptions.DontRequireReceiver);
            else
                _target.SendMessage(_functionName, CachedGameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Leaves _param as it was, so a value from an earlier four-argument call is still sent.
    /// </summary>
    public void SetCommand(Trigger trigger, GameObject target, string command)
    {
        _trigger = trigger;
        _target = target;
        _functionName = command;
    }

    public void SetCommand(Trigger trigger, GameObject target, string command, object param)
    {
        _trigger = trigger;
        _target = target;
        _functionName = command;
        _param = param;
    }
}
