/*
 * Defines three GPIO commands, SET, CLEAR and GET, as Trg0314CommandBase subclasses with module
 * GPIO and separator COLON that differ only in the command value. Each has only a constructor
 * taking a parameter, which is handed to the base, so none of them can be built empty.
 */
namespace Trg0314.Module.Gpio.Command
{
    using Trg0314.Enumerations;
    
    /// <summary>
    /// SET variant; the parameter reaches the base unchanged, and no IsValid override narrows it
    /// here.
    /// </summary>
    public class Trg0314GpioSet : Trg0314CommandBase
    {
        public Trg0314GpioSet(object parameter) : base(parameter)
        {
        }

        public override Trg0314.Enumerations.Trg0314Module Module
        {
            get
            {
                return Trg0314Module.GPIO;
            }
        }

        public override Trg0314.Enumerations.Trg0314Separator Separator
        {
            get
            {
                return Trg0314Separator.COLON;
            }
        }

        public override Trg0314.Enumerations.Trg0314Command Command
        {
            get
            {
                return Trg0314Command.SET;
            }
        }
    }

    /// <summary>
    /// CLEAR variant, shaped like Trg0314GpioSet but with command CLEAR.
    /// </summary>
    public class Trg0314GpioClear : Trg0314CommandBase
    {
        public Trg0314GpioClear(object parameter) : base(parameter)
        {
        }

        public override Trg0314.Enumerations.Trg0314Module Module
        {
            get
            {
                return Trg0314Module.GPIO;
            }
        }

        public override Trg0314.Enumerations.Trg0314Separator Separator
        {
            get
            {
                return Trg0314Separator.COLON;
            }
        }

        public override Trg0314.Enumerations.Trg0314Command Command
        {
            get
            {
                return Trg0314Command.CLEAR;
            }
        }
    }

    /// <summary>
    /// GET variant; it too needs a parameter at construction.
    /// </summary>
    public class Trg0314GpioGet : Trg0314CommandBase
    {
        public Trg0314GpioGet(object parameter) : base(parameter)
        {
        }

        public override Trg0314.Enumerations.Trg0314Module Module
        {
            get
            {
                return Trg0314Module.GPIO;
            }
        }

        public override Trg0314.Enumerations.Trg0314Separator Separator
        {
            get
            {
                return Trg0314Separator.COLON;
            }
        }

        public override Trg0314.Enumerations.Trg0314Command Command
        {
            get
            {
                return Trg0314Command.GET;
            }
        }
    }
}
