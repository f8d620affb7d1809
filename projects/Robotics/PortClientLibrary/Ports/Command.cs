namespace PortClientLibrary.Ports
{
    /// <summary>
    /// A read or a write of one device parameter, by its mnemonic, over the control port
    /// </summary>
    public class Command
    {
        public string Mnemonic { get; private set; }

        /// <summary>
        /// Value to write, or the value read once the command is executed
        /// </summary>
        public string Value { get; set; }

        public bool IsWrite { get; private set; }

        public bool IsExecuted { get; set; }

        public static Command ReadCommand(string mnemonic)
        {
            // A read starts with a null Value and IsWrite false. Value is filled only once the
            // command is executed.
            return new Command { Mnemonic = mnemonic };
        }

        public static Command WriteCommand(string mnemonic, string value)
        {
            // A write carries its value from creation, so the same Value property serves as both
            // input and result.
            return new Command { Mnemonic = mnemonic, Value = value, IsWrite = true };
        }
    }
}
