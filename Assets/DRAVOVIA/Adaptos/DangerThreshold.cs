/*
 * Timer that reports true once danger has stayed above thresholdValue for longer than
 * timeToTrigger seconds. Refresh adds Time.deltaTime, so it expects one call per frame; any value
 * at or below the threshold resets it.
 */
using UnityEngine;

namespace DRAVOVIA.Adaptos
{
    [System.Serializable]
    public class DangerThreshold
    {
        public float timeToTrigger = 5f;
        public float currentTime = 0f;
        public float thresholdValue = 50f;

        public bool Refresh(float danger)
        {
            currentTime = (danger > thresholdValue ? currentTime + Time.deltaTime : 0);
            return currentTime > timeToTrigger;
        }
    }
}
