/*
 * MonoBehaviour whose row-adding and clearing hooks do nothing unless a subclass overrides them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Google2u
{
    public class Google2uComponentBase : MonoBehaviour
    {
        public virtual void AddRowGeneric(List<string> input)
        {
        }

        public virtual void Clear()
        {
        }
    }
}
