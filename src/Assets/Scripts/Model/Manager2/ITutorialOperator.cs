using UnityEngine;

/// <summary> A window that shows its tutorialWindow when opened </summary>
public interface ITutorialOperator
{
	bool TutorialHide { get; set; }
	bool TutorialCondition();
	/// <summary>
	/// SubWindowBase moves the tutorial to target; MainWindowBase ignores it.
	/// </summary>
	void OpenTutorial(Transform target = null);
	void CloseTutorial();
}
