/*
 * Shows a HUD hint after 0.3 s of unscaled time under the pointer and hides it on exit, disable or
 * destroy. currentHintNumber acts as a token: each enter bumps it and hands the new value to
 * ShowHint, and each exit or delayed hide bumps it again, so a pending ShowHint whose value no
 * longer matches shows nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class Hint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private GameObject uiHint;

    private int currentHintNumber;

    private IEnumerator ShowHint(int hintNumber)
    {
        yield return new WaitForSecondsRealtime(0.3f);
        if (hintNumber == currentHintNumber && HUD.Instance != null)
        {
            HUD.Instance.ShowHint(uiHint);
        }
    }

    private void OnDestroy()
    {
        if (uiHint != null && HUD.Instance != null && HUD.Instance.IsHintShown(uiHint))
        {
            HUD.Instance.HideHint(true);
        }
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
        if (HUD.Instance && HUD.Instance.IsHintShown(uiHint))
        {
            HUD.Instance.HideHint(false);
        }
    }

    private void OnDisable()
    {
        if (HUD.Instance && HUD.Instance.gameObject.activeInHierarchy)
        {
            // The hide runs as a coroutine on the HUD because this object is being disabled, and
            // it waits until the end of the frame.
            HUD.Instance.StartCoroutine(HideLater());
        }
    }

    private IEnumerator HideLater()
    {
        yield return new WaitForEndOfFrame();
        currentHintNumber++;
        if (uiHint != null && HUD.Instance != null && HUD.Instance.IsHintShown(uiHint))
        {
            HUD.Instance.HideHint(false);
        }
    }
}
