/*
 * Binds a native minisaganet function that takes a pointer and a length; a private constructor
 * blocks instances.
 */
using System.Runtime.InteropServices;

namespace Saga
{
    /// <summary>
    /// 解包dll的接口
    /// </summary>
    public class MiniSaganet
    {
        [DllImport("minisaganet", CharSet = CharSet.Ansi)]
        public static extern void decode_dll_bundle_data(System.IntPtr data, int len);

        private MiniSaganet()
        {
        }
    }
}
