public interface IBackButtonHandler
{
    /// <return>Whether to prevent further processing</return>
    bool OnBackButton();
}
