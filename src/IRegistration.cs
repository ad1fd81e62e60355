namespace IIoTEnablement
{
    /// <summary>
    /// Implementations may run on worker threads, one per device batch.
    /// </summary>
    public interface IRegistration
    {
        /// <summary>
        /// This is the method for registering device based on one of the supported cloud support
        /// </summary>
        /// <returns>returns type of non-negative integer for success and negative for failure </returns>
        int RegisterDevice();
    }
}
