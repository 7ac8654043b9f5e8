// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Media: the game imports the namespace and uses nothing from it, so it only has to exist.
namespace Microsoft.Xna.Framework.Media
{
    static class MediaNamespace
    {
    }
}
