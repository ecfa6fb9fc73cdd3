/*
 * Shows one advice in a window. Setup stores the advice entry, its runtime record and the owning
 * advisor, then fills the translated title and image and shows or hides the dismiss button.
 * Because UpdateText reads the stored entry, Setup must run before any language change reaches it.
 * Dismiss marks the advice, reports it to the advisor and closes the window.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AdvisorWindow : MonoBehaviour
{
    [SerializeField]
    private MovingText uiTitle;

    [SerializeField]
    private Image uiImage;

    [SerializeField]
    private IconButton uiDismiss;

    private AdvisorData.BaseAdvice data;
    private Advisor.Advice advice;
    private Advisor advisor;

    public void Setup(AdvisorData.BaseAdvice data, Advisor.Advice advice, Advisor advisor, bool allowDismiss)
    {
        this.data = data;
        this.advice = advice;
        this.advisor = advisor;
        UpdateText();
        uiImage.sprite = data.Image;
        uiDismiss.gameObject.SetActive(allowDismiss);
    }

    private void Start()
    {
        TextDatabase.OnCurrentLanguageChanged += UpdateText;
    }

    private void OnDestroy()
    {
        TextDatabase.OnCurrentLanguageChanged -= UpdateText;
    }

    private void UpdateText()
    {
        uiTitle.Text = TextDatabase.Translate(data.Text);
    }

    /// <summary>
    /// Dismisses the text, reduceing the shown count of the icons.
    /// </summary>
    public void Dismiss()
    {
        advice.dismissed = true;
        advisor.Dismiss(advice);
        GetComponent<Window>().Close();
    }
}
