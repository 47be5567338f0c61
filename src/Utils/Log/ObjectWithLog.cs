namespace Assets.Scripts.Utils.Log
{
    /// <summary>
    /// A plain object whose logger names its concrete type.
    /// </summary>
    public class ObjectWithLog
    {
        protected readonly VTLogger logger;

        public ObjectWithLog()
        {
            logger = new VTLogger(GetType());
        }
    }
}
