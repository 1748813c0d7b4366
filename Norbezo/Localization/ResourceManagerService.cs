using System;
using System.Globalization;
using System.Threading;

namespace Norbezo.Localization
{
    /// <summary>
    /// Changes the language of the user interface and tells who listens
    /// </summary>
    public static class ResourceManagerService
    {
        /// <summary>
        /// Raised once the new culture is set
        /// </summary>
        public static event EventHandler<LocaleChangedEventArgs> LocaleChanged;

        /// <summary>
        /// Sets the UI culture of the current thread and of the threads to come, then raises
        /// <see cref="LocaleChanged"/>
        /// </summary>
        /// <param name="localeName">A culture name, e.g. "fr"</param>
        public static void ChangeLocale(string localeName)
        {
            var culture = new CultureInfo(localeName);
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            LocaleChanged?.Invoke(null, new LocaleChangedEventArgs());
        }
    }

    /// <summary>
    /// Arguments of <see cref="ResourceManagerService.LocaleChanged"/>
    /// </summary>
    public class LocaleChangedEventArgs : EventArgs
    {
    }
}
