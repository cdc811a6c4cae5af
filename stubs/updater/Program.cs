// Stand-in for the program's own updater, started with /silent at start-up and /checknow from
// Tools > Check for updates. It updates nothing and exits 0.
namespace updater
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            return 0;
        }
    }
}
