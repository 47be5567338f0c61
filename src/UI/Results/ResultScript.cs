/*
 * Holds the Result view of one result row prefab.
 */
using UnityEngine;
namespace Assets.Scripts.UI.Results
{
    public class ResultScript : MonoBehaviour
    {
        public Result result;
    }
}
