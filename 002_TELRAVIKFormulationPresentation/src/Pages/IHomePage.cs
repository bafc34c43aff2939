namespace TELRAVIK.Formulation.Presentation.Pages
{
    /// <summary>
    /// Home page contract: version, licence expiry and offline days left.
    /// </summary>
    public interface IHomePage
    {
    }
}
