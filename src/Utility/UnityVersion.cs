/*
 * Reports that the running Unity version is 2017 or newer; the check always returns true.
 */
namespace OBTAVEL.Utility
{
    public static class UnityVersion
    {
        public static bool Is2017OrNewer()
		{
			return true;
		}
    }
}
