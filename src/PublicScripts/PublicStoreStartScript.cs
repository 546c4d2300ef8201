/*
 * Initialises three stores in Awake, in this order: gaze plugin client, reconnect check client,
 * eye data.
 */
using PublicScripts.Store;
using UnityEngine;

namespace PublicScripts
{
public class PublicStoreStartScript : MonoBehaviourWrapper
{

    private void Awake()
    {
        Singleton<GazePluginClientStore>.Instance.init();
        Singleton<ReconnectCheckClientStore>.Instance.init();
        Singleton<EyeDataStore>.Instance.init();
    }
}
}
