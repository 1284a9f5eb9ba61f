using UnityEngine;
using Util;

namespace Outrun
{
    /// <summary>
    /// Root of an obstacle prefab, returned to the pool when a shield clears it.
    /// </summary>
    public class ObstacleObject : MonoBehaviour
    {
        public void Despawn()
        {
            PoolManager.Despawn(gameObject);
        }
    }
}
