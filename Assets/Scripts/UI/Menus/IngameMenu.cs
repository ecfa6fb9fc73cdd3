/*
 * Runs the in-game pause menu. SetType chooses a normal, game-over or demo-end look by toggling
 * backgrounds and buttons and tinting the background material. Enabling the menu always returns to
 * the main panel and takes a cursor request that is released on disable. New game, load, main menu
 * and quit first open a shared confirmation box and store their work in yesAction, which Yes or
 * the Enter key runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

public class IngameMenu : MonoBehaviour
{
    public enum Type
    {
        Normal,
        GameOver,
        DemoEnd
    }

    [SerializeField] private Color backgroundNormal = Color.white;
    [SerializeField] private Color backgroundGameOver = Color.white;
    [SerializeField] private Color backgroundDemoEnd = Color.white;

    [SerializeField] private Image uiBackground;
    [SerializeField] private GameObject uiNormalBackground;
    [SerializeField] private GameObject uiGameOverBackground;
    [SerializeField] private GameObject uiDemoEndBackground;
    [SerializeField] private GameObject uiNormalButtonBackground;
    [SerializeField] private GameObject uiGameOverButtonBackground;
    [SerializeField] private GameObject uiContinueButton;
    [SerializeField] private GameObject uiSaveButton;
    [SerializeField] private GameObject uiExitMessageBox;
    [SerializeField] private GameObject uiMain;
    [SerializeField] private GameObject uiSave;
    [SerializeField] private GameObject uiLoad;
    [SerializeField] private GameObject uiOptions;
    [SerializeField] private GameObject uiFeedback;
    [SerializeField] private SaveLoadList saveLoadList;
    [SerializeField] private GameObject uiLoading;
    [SerializeField] private Image uiLoadingBar;
    [SerializeField] private Toggle uiMenuToggle;
    private AsyncOperation loading = null;

    /// <summary>
    /// Holds the action of the last confirmation request; each request replaces it, and it is not
    /// cleared when the box closes.
    /// </summary>
    private Action yesAction;
    private int cursorId;

    private void Start()
    {
        SetType(Type.Normal);
    }

    private void OnEnable()
    {
        Main();
        cursorId = HUD.Instance.SetCursor(HUD.CursorType.Normal, 100);
    }

    private void OnDisable()
    {
        HUD.Instance.ResetCursor(cursorId);
    }

    public void Main()
    {
        uiMain.SetActive(true);
        uiSave.SetActive(false);
        uiLoad.SetActive(false);
        uiOptions.SetActive(false);
        uiFeedback.SetActive(false);
    }

    public void SetType(Type type)
    {
        uiNormalBackground.SetActive(type == Type.Normal);
        uiGameOverBackground.SetActive(type == Type.GameOver);
        uiDemoEndBackground.SetActive(type == Type.DemoEnd);

        uiNormalButtonBackground.SetActive(type == Type.Normal);
        // Game-over and demo-end share one button background, and both hide Continue and Save.
        uiGameOverButtonBackground.SetActive(type != Type.Normal);

        uiContinueButton.SetActive(type == Type.Normal);
        uiSaveButton.SetActive(type == Type.Normal);

        switch (type)
        {
            case Type.Normal:
                // The tint is written to the _Color property of the Image's material.
                uiBackground.material.SetColor("_Color", backgroundNormal);
                break;
            case Type.GameOver:
                uiBackground.material.SetColor("_Color", backgroundGameOver);
                break;
            case Type.DemoEnd:
                uiBackground.material.SetColor("_Color", backgroundDemoEnd);
                break;
        }
    }

    public void ContinueGame()
    {
        gameObject.SetActive(false);
    }

    public void NewGame()
    {
        // LoadFilename is cleared when the box opens, before the player confirms.
        WorldView.LoadFilename = null;
        uiExitMessageBox.SetActive(true);
        yesAction = () => {
            Analytics.EndGameLogAnalytics("NewGame", Analytics.EndGameType.Quit);
            uiExitMessageBox.SetActive(false);
            uiLoading.SetActive(true);
            // The Game scene loads asynchronously; Update shows its progress.
            loading = SceneManager.LoadSceneAsync("Game");
        };
    }

    public void LoadGame()
    {
        uiExitMessageBox.SetActive(true);
        yesAction = () => {
            Analytics.EndGameLogAnalytics("LoadGame", Analytics.EndGameType.Quit);
            uiExitMessageBox.SetActive(false);
            saveLoadList.Load();
        };
    }

    public void SaveGame()
    {

    }

    public void MainMenu()
    {
        uiExitMessageBox.SetActive(true);
        yesAction = () => {
            Analytics.EndGameLogAnalytics("MainMenu", Analytics.EndGameType.Quit);
            SceneManager.LoadScene("MainMenu");
        };
    }

    public void Options()
    {

    }

    public void QuitGame()
    {
        uiExitMessageBox.SetActive(true);
        yesAction = () => {
            Analytics.EndGameLogAnalytics("Quit", Analytics.EndGameType.Quit);
            Application.Quit();
        };
    }

    public void Yes()
    {
        yesAction?.Invoke();
    }

    /// <summary>
    /// True while the exit box is open or while any sub-panel has replaced the main panel.
    /// </summary>
    public bool IsMessageBoxActive => uiExitMessageBox.activeSelf || !uiMain.activeSelf;

    public void CloseExitMessageBox()
    {
        // Acts as a two-step back: it closes the exit box first, otherwise it returns from a
        // sub-panel to the main panel.
        if (uiExitMessageBox.activeSelf)
            uiExitMessageBox.SetActive(false);
        else
            Main();
    }

    private void Update()
    {
        // While a box or sub-panel is open, either Enter key runs the stored action; otherwise
        // Escape turns the menu toggle off if it is on.
        if (IsMessageBoxActive)
        {
            if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                yesAction?.Invoke();
        }
        else if(Input.GetKeyDown(KeyCode.Escape) && uiMenuToggle.isOn)
            uiMenuToggle.isOn = false;

        // The loading bar follows the async scene load once one has started.
        if (loading != null)
            uiLoadingBar.fillAmount = loading.progress;
    }
}
