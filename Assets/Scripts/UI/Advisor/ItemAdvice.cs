/*
 * Shows one advice as a list item with its icon and translated text, and keeps the text in step
 * with the current language. A left click goes through the attached Button and asks the advisor to
 * open the advice window, passing on the dismiss option given to Setup. A right click dismisses
 * the advice through the advisor without opening the window.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemAdvice : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private Image uiIcon;

    [SerializeField]
    private Text uiText;

    private AdvisorData.BaseAdvice data;
    private Advisor Advisor;
    private Advisor.Advice advice;

    public void Setup(AdvisorData.BaseAdvice data, Advisor.Advice advice, Advisor advisor, bool allowDismiss)
    {
        Advisor = advisor;
        this.advice = advice;
        this.data = data;
        uiIcon.sprite = data.Icon;
        UpdateTexts();
        GetComponent<Button>().onClick.AddListener(() =>
        {
            advisor.ShowWindow(data, advice, allowDismiss);
        });
    }

    private void Start()
    {
        TextDatabase.OnCurrentLanguageChanged += UpdateTexts;
    }

    private void OnDestroy()
    {
        TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
    }

    private void UpdateTexts()
    {
        uiText.text = TextDatabase.Translate(data.Text);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // Unlike AdvisorWindow.Dismiss, this path does not set advice.dismissed itself before
            // calling the advisor.
            Advisor.Dismiss(advice);
        }

    }
}
