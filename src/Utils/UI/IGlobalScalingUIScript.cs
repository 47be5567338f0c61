namespace Assets.Scripts.Utils.UI
{
    /// <summary>
    /// A UI script that adapts to the user's global UI scale (1 to 1.5).
    /// </summary>
    public interface IGlobalScalingUIScript
    {
        void SetGlobalUIScale(float scale);
    }
}
