namespace TCoreAPI
{
    public class Defines
    {
        /// <summary>
        /// Where a child program's window sits in its caller's window (Util.ExecExternalExe).
        /// </summary>
        public enum ProcessWindowPosition
        {
            None,
        }

        /// <summary>
        /// The share of the caller window's height that a child program's window takes.
        /// </summary>
        public enum ProcessWindowHeight
        {
            None,
        }
    }
}
