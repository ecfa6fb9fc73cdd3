/*
 * Shows a station tag's hover hint after a short delay. Setup fills the translated name and
 * description, and pointer enter starts a delayed show. Pointer exit or destruction hides the hint
 * if the HUD is currently showing this one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StationTag : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
    [SerializeField]
    private GameObject uiHint;

    [SerializeField]
    private Text uiHintName;

    [SerializeField]
    private Text uiHintDesc;

    /// <summary>
    /// A token that cancels pending shows: enter passes the incremented value to the coroutine, and
    /// exit increments it again. A show started with 1 then finds 2 after leaving and does nothing.
    /// </summary>
    private int currentHintNumber;

    public void Setup(TagData data)
    {
        uiHintName.text = TextDatabase.Translate(data.Title);
        uiHintDesc.text = TextDatabase.Translate(data.Description);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (uiHint != null)
        {
            StartCoroutine(ShowHint(++currentHintNumber));
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        currentHintNumber++;
        if (HUD.Instance != null && HUD.Instance.IsHintShown(uiHint))
        {
            HUD.Instance.HideHint(false);
        }
    }

    private IEnumerator ShowHint(int hintNumber)
    {
        // Uses real time, so the delay still runs when the game's time scale is slowed or zero.
        yield return new WaitForSecondsRealtime(0.3f);
        if (hintNumber == currentHintNumber && HUD.Instance != null)
        {
            HUD.Instance.ShowHint(uiHint);
        }
    }

    protected void OnDestroy()
    {
        if (uiHint != null && HUD.Instance != null && HUD.Instance.IsHintShown(uiHint))
        {
            HUD.Instance.HideHint(true);
        }
    }
}
