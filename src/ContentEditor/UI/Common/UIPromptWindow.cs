/*
 * Holds a text editor and a viewer for a prompt.
 */
using UnityEngine;

public class UIPromptWindow : Window {

    public UITextEditor textEditor;
    public UITextViewer textViewer;

    public UIPromptWindow()
    {
    }
}
