namespace Norbezo.Models
{
    /// <summary>
    /// Languages of the user interface. Each name, in lower case, is a culture name; the first is
    /// the language of the neutral resources.
    /// </summary>
    public enum ELanguage
    {
        FR,
        EN,
    }
}
