/*
 * Stand-in for the native library minisaganet, which decodes the game's scripts bundle in place.
 * The stand-in leaves the bytes as they are.
 */
void decode_dll_bundle_data(unsigned char *data, int len)
{
    (void)data;
    (void)len;
}
