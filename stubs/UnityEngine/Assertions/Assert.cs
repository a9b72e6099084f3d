// Stand-in for UnityEngine.Assertions (Unity engine): the namespace callers name.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
