// Stand-in for squirrel.windows' ShortcutLocation (squirrel.windows is not served here): only the
// places the Manager asks for. Norbezo's AutoUpdaterUtils creates the shortcuts.
using System;

namespace Squirrel
{
    /// <summary>
    /// Where the shortcuts of an installed tool are created
    /// </summary>
    [Flags]
    public enum ShortcutLocation
    {
        StartMenu = 1,
        Desktop = 2,
    }
}
