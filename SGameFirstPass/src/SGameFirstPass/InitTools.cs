using UnityEngine;
using UnityEngine.UI;
using System;

namespace SGameFirstPass
{
    /// <summary>
    /// 初始化前用到的工具
    /// </summary>
    public abstract class InitTools
    {
        /// <summary>
        /// 获得SD卡目录
        /// </summary>
        /// <returns>SD卡目录</returns>
        public static string get_sd_card_path()
        {
            // Goes through the Java bridge, so it works only on an Android player; the class
            // wrapper and the returned directory object are both disposed here.
            using (AndroidJavaClass jc = new AndroidJavaClass("android.os.Environment"))
            {
                using (AndroidJavaObject jo = jc.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
                {
                    return jo.Call<string>("getAbsolutePath");
                }
            }
        }
    }
}
