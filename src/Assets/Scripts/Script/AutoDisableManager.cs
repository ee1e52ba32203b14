/*
 * Deactivates children whose positions fall outside the rectangle spanned by topLeft and
 * bottomRight, and reactivates them when they come back inside. LateUpdate reruns this only when
 * this object's world position or scale changes. Children are listed once, and only when there are
 * more than minCount of them; with fewer, nothing is toggled.
 */
using UnityEngine;
using System.Collections.Generic;

public class AutoDisableManager : CachedComponentBase
{
  List<Transform> _childs = new List<Transform>();

  public Transform topLeft;
  public Transform bottomRight;
  public int minCount = 5;
  Vector3 prevPosition;
  Vector3 prevScale;

  void LateUpdate()
  {
    if (CachedTransform.position != prevPosition || CachedTransform.lossyScale != prevScale) {
      prevPosition = CachedTransform.position;
      prevScale = CachedTransform.lossyScale;
      Reposition();
    }
  }

  public void Reposition()
  {
    if (_childs.Count == 0){
      _Init();
    }

    if (_childs.Count == 0) {
      return;
    }

    for (int i = 0, max = _childs.Count; i < max; i++) {
      var certainChild = _childs[i];
      var certainGameObject = certainChild.gameObject;
      if (!certainGameObject.activeInHierarchy) {
        if (_IsContains(certainChild.position)) {
          certainGameObject.SetActive(true);
        }
      } else {
        if (!_IsContains(certainChild.position)) {
          certainGameObject.SetActive(false);
        }
      }
    }
  }

  void _Init()
  {
    // Example: with minCount 5, six children get listed but five do not, and the list is retried
    // on the next Reposition.
    if (CachedTransform.childCount > minCount) {
      for (int i = 0, max = CachedTransform.childCount; i < max; i++) {
        _childs.Add(CachedTransform.GetChild(i));
      }
    }
  }

  bool _IsContains(Vector3 position)
  {
    // X must lie between the two corners, and y between bottomRight below and topLeft above.
    // Points on an edge count as inside.
    var isOutsideX = position.x < topLeft.position.x || position.x > bottomRight.position.x;

    if (isOutsideX) {
      return false;
    }

    var isOutsideY = position.y > topLeft.position.y || position.y < bottomRight.position.y;
    if (isOutsideY) {
      return false;
    }
    return true;
  }
}
