// Stand-in for NGUI's UIViewport: the corners of the screen area a camera draws into.
using UnityEngine;

public class UIViewport : MonoBehaviour
{
	public Transform topLeft;
	public Transform bottomRight;
}
