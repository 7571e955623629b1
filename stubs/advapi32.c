/*
 * Stand-in for the Windows advapi32 library, with only the function that the suite calls before
 * it looks for a desktop user to impersonate: clsConnection and HttpDownloader call RevertToSelf.
 * Nothing is impersonated on this platform, so returning to the process's own token succeeds.
 * Built as libadvapi32.so (see README) and found through LD_LIBRARY_PATH.
 */
int RevertToSelf(void)
{
    return 1;
}
