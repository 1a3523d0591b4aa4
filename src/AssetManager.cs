/*
 * Thin wrappers over Resources; unloading skips a null asset, such as a failed load.
 */
using UnityEngine;

public static class AssetManager
{
    public static T LoadAsset<T>(string name) where T : Object
    {
        return Resources.Load<T>(name);
    }

    public static void UnloadAsset<T>(T asset) where T : Object
    {
        if (asset != null)
            Resources.UnloadAsset(asset);
    }
}
