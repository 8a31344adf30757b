/*
 * A MonoBehaviour whose logo-finished callback does nothing when called.
 */
using UnityEngine;

namespace SGameFirstPass
{
    public class LogoUI : MonoBehaviour
    {
        public void on_logo_finished()
        {
        }
    }
}
