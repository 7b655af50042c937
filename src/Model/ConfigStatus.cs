namespace LoRa.Configure.Model
{
    /// <summary>
    /// The status of a command's write. The order matters: every value below Succeed counts as
    /// failed once a write has finished waiting.
    /// </summary>
    public enum ConfigStatus
    {
        Executing,
        Failed,
        Succeed
    }
}
