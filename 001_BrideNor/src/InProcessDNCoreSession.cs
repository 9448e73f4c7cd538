namespace BrideNor
{
    /// <summary>
    /// The single session used when native code calls into the managed runtime in the same process.
    /// </summary>
    public class InProcessDNCoreSession : DNCoreSession
    {
        private static InProcessDNCoreSession m_instance = null;

        /// <summary>
        /// Lazily creates the instance; when two threads race on first use, the first instance
        /// stored is the one both get.
        /// </summary>
        public static InProcessDNCoreSession GetInstance()
        {
            if (m_instance == null)
            {
                System.Threading.Interlocked.CompareExchange(ref m_instance, new InProcessDNCoreSession(), null);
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
