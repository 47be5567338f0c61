/*
 * Parameterless UnityEvent, made serializable so it can be assigned in the Inspector.
 */
using UnityEngine.Events;

namespace Assets.Scripts.UI.Dialog
{
    [System.Serializable]
    public class StartRaceCountdownFinished : UnityEvent
    {
    }
}
