/*
 * Declares six states with default values 0 through 5.
 */
namespace Manager.Core.Models
{
    public enum EStatus
    {
        Installed,
        NotInstalled,
        NotAvailable,
        UpdateAvailable,
        Downloading,
        Multi,
    }
}
