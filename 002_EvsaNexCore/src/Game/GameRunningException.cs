namespace EvsaNex.Core.Game
{
    /// <summary>
    /// Raised when config.cfg is to be touched while American Truck Simulator is running.
    /// </summary>
    public sealed class GameRunningException : System.InvalidOperationException
    {
        /// <summary>
        /// Being an InvalidOperationException, it is caught by any handler for that type.
        /// </summary>
        public GameRunningException()
            : base("American Truck Simulator is running.")
        {
        }
    }
}
