/*
 * Exposes named device parameters that are read and written over a control port through a shared
 * PortCommander. Each concrete parameter supplies a mnemonic and the text conversion for its value
 * type, while the template builds read or write commands from them, runs them on the commander and
 * turns failed commands into exceptions. Writes are first checked against ValidValueSet, and
 * successful reads and writes are stored in LastValue. The commander must be assigned, typically
 * through IParameterPropWithCommander, before any Read or Write.
 */
using PortClientLibrary;
using PortClientLibrary.Ports;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ValidValueRange;


namespace ParameterProperties
{
    public abstract class ParameterPropTemplate<TValue> : IParameterPropWithCommander where TValue : IComparable
    {
        /// <summary>
        /// The getter is private, so outside code can only inject the commander; until it is set,
        /// Read and Write throw IOException.
        /// </summary>
        public PortCommander Commander { private get; set; }

        protected abstract string Mnemonic { get; }

        public virtual IKnowValidValues<TValue> ValidValueSet { get; set; }

        protected virtual string ConvertToProtocolValue(TValue value)
        {
            return value.ToString();
        }
        protected abstract TValue ConvertFromProtocolValue(string value);

        public bool HasSetterOnly
        {
            get;
            protected set;
        }

        public virtual TValue Read()
        {
            if (Commander == null)
            {
                throw new IOException("No connection with the control port had been established");
            }
            // Setter-only parameters never query the port and return default (0, false or null)
            // without updating LastValue.
            if (HasSetterOnly)
            {
                return default(TValue);
            }
            var readCommand = Command.ReadCommand(Mnemonic);
            Commander.PerformCommand(readCommand);
            if (!readCommand.IsExecuted)
            {
                throw new IOException();
            }
            // Save the value for potential further use. Could be seen as caching the value
            LastValue = ConvertFromProtocolValue(readCommand.Value);
            return LastValue;
        }

        public virtual void Write(TValue value)
        {
            if (Commander == null)
            {
                throw new IOException("No connection with the control port had been established");
            }
            // Validation happens before any command is built, so rejected values never reach the
            // port.
            if (!Accepts(value))
            {
                throw new ArgumentOutOfRangeException(GetType().Name);
            }
            // Trim strips whitespace that a ToString override might add around the protocol text.
            Command cmd = Command.WriteCommand(Mnemonic, ConvertToProtocolValue(value).Trim());
            Commander.PerformCommand(cmd);
            if (!cmd.IsExecuted)
            {
                // A command the device did not execute raises the same exception as a local range
                // failure, and LastValue keeps its previous value.
                throw new ArgumentOutOfRangeException(GetType().Name);
            }
            LastValue = value;
        }

        public bool Accepts(TValue value)
        {
            return ValidValueSet.Contains(value);
        }

        /// <summary>
        /// Holds the last successfully read or written value, or default before the first success.
        /// </summary>
        public TValue LastValue { get; private set; }
    }

    public abstract class ParameterProp : ParameterPropTemplate<int>
    {
        protected override int ConvertFromProtocolValue(string value)
        {
            return Int32.Parse(value);
        }
    }

    public abstract class ParameterPropString : ParameterPropTemplate<string>
    {
        protected override string ConvertFromProtocolValue(string value)
        {
            return value;
        }
    }

    public abstract class ParameterPropFloat : ParameterPropTemplate<float>
    {
        protected override string ConvertToProtocolValue(float value)
        {
            // en-GB forces '.' as decimal separator, so 2.5f is sent as "2.5" even where the OS
            // culture uses a comma.
            CultureInfo cultureInfo = CultureInfo.CreateSpecificCulture("en-GB");
            return value.ToString(cultureInfo);
        }
        protected override float ConvertFromProtocolValue(string value)
        {
            // Currently this assumes that we only have floats
            // with using the point and the current OS' system culture
            // is using something else than '.' as decimal separator.
            CultureInfo cultureInfo = CultureInfo.CreateSpecificCulture("en-GB");
            return float.Parse(value, cultureInfo);
        }
    }

    public abstract class ParameterPropUint : ParameterPropTemplate<uint>
    {
        protected override uint ConvertFromProtocolValue(string value)
        {
            return UInt32.Parse(value);
        }
    }

    public abstract class ParameterPropBool : ParameterPropTemplate<bool>
    {
        protected override bool ConvertFromProtocolValue(string value)
        {
            // Boolean.Parse accepts "true" or "false" in any letter case and throws
            // FormatException for anything else, such as "1".
            return Boolean.Parse(value);
        }
    }

    /// <summary>
    /// Lets code that holds many parameters hand them a commander without being able to read it
    /// back.
    /// </summary>
    public interface IParameterPropWithCommander
    {
        PortCommander Commander { set; }
    }
}
