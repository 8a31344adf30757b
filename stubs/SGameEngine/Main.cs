// Stand-in for the game's scripts: the entrance that the first pass calls once it has patched.
using SGameFirstPass;
using UnityEngine;

namespace SGameEngine
{
    public static class Main
    {
        public static void main()
        {
            Debug.Log("[Main](main) game started, version " + InitSceneLoader.g_local_version_string);
            Application.Quit();
        }
    }
}
