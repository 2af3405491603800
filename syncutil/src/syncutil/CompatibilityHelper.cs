namespace syncutil
{
    /// <summary>
    /// Made once at start-up by Program.Main; nothing on it is called.
    /// </summary>
    class CompatibilityHelper
    {
    }
}
