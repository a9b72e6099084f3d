// Stand-in for Soomla Store: the game imports its namespace (Soomla.Store) and calls nothing in it.
namespace Soomla.Store
{
    public static class SoomlaStore
    {
    }
}
