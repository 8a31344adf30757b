/*
 * A ScriptableObject asset holding a bundle number and an engine version string.
 */
using System;
using UnityEngine;

namespace SGameFirstPass
{
    public class Version : ScriptableObject
    {
        public int bundle = 1;
        public string engine = "1.0";
    }
}
