/*
 * Shows the translated mission texts, fades the group in over one second and only then activates
 * the next button. Leaving resets game speed to 1 and tells WorldView the cutscene closed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MissionScreen : MonoBehaviour
{
    [SerializeField]
    private Text uiMissionConditionsText;
    [SerializeField]
    private Text uiMissionInfoText;

    [SerializeField]
    private Button uiNextButton;

    [SerializeField]
    private CanvasGroup uiMissionGroup;

    public void Setup(string conditions, string infoText)
    {
        uiMissionConditionsText.text = TextDatabase.Translate(conditions);
        uiMissionInfoText.text = TextDatabase.Translate(infoText);


        DOTween.Sequence()
            .Append(uiMissionGroup.DOFade(1,1f))
            .AppendCallback(()=>
            {
                uiNextButton.gameObject.SetActive(true);
            });
    }

    public void LaunchGameFromMission()
    {
        // Destroy is deferred to the end of the frame, so the WorldView calls below still run.
        Destroy(this.gameObject);
        WorldView.Instance.SetGameSpeed(1f);
        WorldView.Instance.CutSceneClosed();
    }

}
