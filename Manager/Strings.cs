using Manager.Core.Resources;
using Norbezo.Localization;
using Norbezo.ViewModels;

namespace Manager
{
    /// <summary>
    /// The window's labels from <see cref="LocalizableStrings"/>, bound by key, e.g.
    /// {Binding [Menu_Show]}; they follow a change of language
    /// </summary>
    public class Strings : BaseViewModel
    {
        public Strings()
        {
            ResourceManagerService.LocaleChanged += (sender, e) => OnPropertyChanged("Item[]");
        }

        public string this[string key] => LocalizableStrings.ResourceManager.GetString(key, LocalizableStrings.Culture);
    }
}
