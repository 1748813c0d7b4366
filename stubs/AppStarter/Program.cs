// Stand-in for the maker's launcher AppStarter.exe, which the Manager copies into each installed
// tool's folder. It does nothing: the real launcher is not part of this project.
namespace AppStarter
{
    public static class Program
    {
        public static void Main()
        {
        }
    }
}
