using Assets.Scripts.Utils.Log;

namespace Assets.Scripts.Utils.UI
{
    /// <summary>
    /// Base of the UI scripts that switch to a phone layout once, at Start, on phone screens.
    /// </summary>
    public abstract class PhoneSizeScalingScript : MonoBehaviourWithLog
    {
        /// <summary>
        /// True on phone screens, from Start on.
        /// </summary>
        protected bool phoneSize;

        protected virtual void Start()
        {
            phoneSize = UIUtils.IsPhone;
            if (phoneSize)
            {
                SetPhoneSize();
            }
        }

        /// <summary>
        /// Applies the phone layout; the default layout needs nothing.
        /// </summary>
        public virtual void SetPhoneSize()
        {
        }
    }
}
