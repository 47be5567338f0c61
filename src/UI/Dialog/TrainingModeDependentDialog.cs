/*
 * Base for race- or training-dependent dialogs: every RaceMode assignment, even of an unchanged
 * value, reruns SetDialog.
 */
namespace Assets.Scripts.UI.Dialog
{
    public abstract class TrainingModeDependentDialog : DialogScript
    {
        private bool raceMode;
        public bool RaceMode
        {
            get
            {
                return raceMode;
            }
            set
            {
                raceMode = value;
                SetDialog();
            }
        }

        protected abstract void SetDialog();
    }
}
