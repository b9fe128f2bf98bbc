namespace Welvemex.TranslationManager.Core.Providers
{
    /// <summary>
    /// The back-office views a provider shows: its settings, and a submitted job.
    /// </summary>
    public class TranslationProviderViews
    {
        public string Config { get; set; }
        public string Submitted { get; set; }
    }
}
