namespace BrideNor
{
    /// <summary>
    /// The single session used when native code calls into the managed runtime in the same process.
    /// </summary>
    public class InProcessDNCoreSession : DNCoreSession
    {
        private static InProcessDNCoreSession m_instance = null;

        /// <summary>
        /// Lazily creates the instance; the check is not synchronized, so first use from two
        /// threads could build two.
        /// </summary>
        public static InProcessDNCoreSession GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new InProcessDNCoreSession();
            }

            return m_instance;
        }

        public void Init()
        {
            // Drops all known handles, so handles issued before Init no longer decode.
            m_knownHandles.Clear();
        }

        private InProcessDNCoreSession()
        {
        }
    }
}
