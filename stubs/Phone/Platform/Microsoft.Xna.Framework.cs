/*
 * Stand-in for Microsoft.Xna.Framework (XNA on the phone): the dispatcher that must be pumped
 * before the media player is used; nothing to pump here.
 */
namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        public static void Update()
        {
        }
    }
}
