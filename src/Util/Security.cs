namespace Garviza.Util
{
    /// <summary>
    /// The access level of the running program, which the variables and the transmitter factory
    /// compare against. It starts at Normal; nothing in the program raises it.
    /// </summary>
    public class Security
    {
        private static Security instance;
        private SecurityLevel level = SecurityLevel.Normal;

        /// <summary>
        /// The one access level of the program.
        /// </summary>
        public static Security Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Security();
                }
                return instance;
            }
        }

        /// <summary>
        /// The current access level.
        /// </summary>
        public SecurityLevel Level
        {
            get { return level; }
        }

        private Security()
        {
        }
    }
}
