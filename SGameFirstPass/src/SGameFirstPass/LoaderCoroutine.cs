/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace SGameFirstPass
{
    public class LoaderCoroutine : MonoBehaviour
    {

    }
}
