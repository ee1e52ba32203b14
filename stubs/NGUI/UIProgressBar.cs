// Stand-in for the progress bar of the project's NGUI copy: holds its value.
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public float Value { get; set; }
}
