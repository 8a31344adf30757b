/*
 * Fetches the scripts bundle from the streaming or persist folder inside a coroutine and loads its
 * single TextAsset. It pins the bytes, passes them to the native decode, then loads that same
 * array as an assembly. The assembly is kept in a static field, so get_type returns null until
 * init has succeeded. A bundle that fails to load logs an error and leaves the field null.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;

namespace SGameFirstPass
{
    /// <summary>
    /// Loads the game's scripts from their bundle, decoded by the native minisaganet.
    /// </summary>
    public static class AssemblyLoader
    {
        public const string ASSEMBLY_BUNDLE_NAME = "scripts";

        private static Assembly assembly_;

        public static IEnumerator init(bool _from_package)
        {
            // Cleared first, so a rerun that fails leaves get_type answering null instead of
            // returning types from the earlier assembly.
            assembly_ = null;
            string dir_url = _from_package ? InitConst.BUNDLE_STREAMING_DATA_DIR_URL : InitConst.BUNDLE_PERSIST_DATA_DIR_URL;
            string url = string.Format("{0}/{1}.unity3d", dir_url, ASSEMBLY_BUNDLE_NAME);
            WWW www = new WWW(url);
            yield return www;
            AssetBundle asset_bundle = www.assetBundle;
            if (asset_bundle == null)
            {
                Debug.LogError(string.Format("[AssemblyLoader](init) load {0} failed: {1}", url, www.error));
                yield break;
            }

            var request = asset_bundle.LoadAsync(ASSEMBLY_BUNDLE_NAME, typeof(TextAsset));
            yield return request;
            byte[] bytes = ((TextAsset)request.asset).bytes;
            asset_bundle.Unload(false);
            www.Dispose();

            // Pinning stops the garbage collector from moving the array while native code holds
            // its address; finally frees the pin even if decoding throws.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Saga.MiniSaganet.decode_dll_bundle_data(handle.AddrOfPinnedObject(), bytes.Length);
            }
            finally
            {
                handle.Free();
            }
            assembly_ = Assembly.Load(bytes);
            Debug.Log(string.Format("[AssemblyLoader](init) loaded {0} from {1}", assembly_.GetName().Name, url));
        }

        public static Type get_type(string _full_name)
        {
            return assembly_ == null ? null : assembly_.GetType(_full_name);
        }
    }
}
