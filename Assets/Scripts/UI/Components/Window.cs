using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The most general GUI element that has a close button
/// </summary>
public class Window : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private Text uiCloseHint;

    /// <summary>
    /// Registry of every started window. It is static and therefore outlives scenes.
    /// </summary>
    private static List<Window> windows = new List<Window>();
    public static IReadOnlyList<Window> Windows
    {
        get
        {
            return windows;
        }
    }

    private bool pinned;

    public void Start()
    {
        // Windows register in Start, so a window that has not had its first frame yet is not
        // reached by CloseAll.
        windows.Add(this);
        UpdateTexts();
        TextDatabase.OnCurrentLanguageChanged += UpdateTexts;
    }

    public void OnDestroy()
    {
        windows.Remove(this);
        TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
    }

    private void UpdateTexts()
    {
        if (uiCloseHint)
        {
            uiCloseHint.text = TextDatabase.Translate("window.close") + " (" + KeyBindings.ToString(KeyCode.Escape) + ")";
        }
    }

    /// <summary>
    /// Closes this window
    /// </summary>
    public void Close()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Brings this window into front
    /// </summary>
    public void BringToFront()
    {
        transform.SetAsLastSibling();
    }

    /// <summary>
    /// Indicates if a window should not be closed if ESC is pressed
    /// </summary>
    public bool Pinned
    {
        get
        {
            return pinned;
        }
    }

    /// <summary>
    /// Sets if a window should not be closed if ESC is pressed
    /// </summary>
    /// <param name="pinned">True if the window should not be closed if ESC is pressed</param>
    public void SetPinned(bool pinned)
    {
        this.pinned = pinned;
    }

    /// <summary>
    /// Closes all windows
    /// </summary>
    public static void CloseAll()
    {
        // Destroy is deferred to the end of the frame, so the closed windows stay in the list
        // until their OnDestroy runs.
        for (int i = windows.Count - 1; i >= 0; i--)
        {
            windows[i].Close();
        }
    }

    public static void Restart()
    {
        // Only forgets the references and destroys nothing.
        windows.Clear();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        BringToFront();
    }
}
