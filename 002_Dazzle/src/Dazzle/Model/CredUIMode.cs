namespace Dazzle.Model
{
    /// <summary>
    /// Whether a refresh may show credential prompts.
    /// </summary>
    public enum CredUIMode
    {
        Prompt,
        IfAppPickerIsOpen,
        AlwaysPrompt,
        Interactive,
        Explicit,
        UserOnDemand,
        AllowNonCritical,
        Disallow,
        NoPrompt,
        PreventUI,
        Quiet,
        Silent,
        DoThrowExceptions
    }
}
