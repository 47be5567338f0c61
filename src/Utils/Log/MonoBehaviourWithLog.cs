using UnityEngine;

namespace Assets.Scripts.Utils.Log
{
    /// <summary>
    /// A component whose logger names its concrete type.
    /// </summary>
    public class MonoBehaviourWithLog : MonoBehaviour
    {
        protected readonly VTLogger logger;

        public MonoBehaviourWithLog()
        {
            logger = new VTLogger(GetType());
        }
    }
}
