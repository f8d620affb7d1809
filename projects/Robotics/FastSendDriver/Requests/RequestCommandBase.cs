using System;
using System.Text;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Requests
{
    /// <summary>
    /// Provides base class for fsd requests
    /// </summary>
    public abstract class RequestCommandBase
    {
        /// <summary>
        /// Used only if a subclass never sets _DatagramLength, and in that case _Datagram stays
        /// null.
        /// </summary>
        private int _DTLength = 8;
        /// <summary>
        /// Layout: bytes 0–3 hold the command code and bytes 4–7 the data length. Parameter n sits
        /// at offset 8+4n. Integers use BitConverter's host byte order.
        /// </summary>
        protected byte[] _Datagram;

        /// <summary>
        /// Gets type of the packet telegram
        /// </summary>
        public abstract Packettype FunctionCode { get; }

        /// <summary>
        /// The length of data context
        /// </summary>
        protected virtual int _DataLength { get { return 0; } }
        /// <summary>
        /// The length of the telegram
        /// </summary>
        protected int _DatagramLength
        {
            get
            {
                return this._DTLength;
            }

            set
            {
                this._DTLength = value;
                // Each set allocates a new zeroed buffer, so subclasses must set the length in
                // their constructor before any Fill call.
                this._Datagram = new byte[this._DTLength];
            }
        }

        protected RequestCommandBase()
        {

        }

        /// <summary>
        /// Gets telegram to send to fsd
        /// </summary>
        /// <returns>The telegram</returns>
        public byte[] GetDatagram()
        {
            // Refills the same array on every call and returns that array, not a copy.
            FillDatagram();
            return this._Datagram;
        }

        /// <summary>
        /// Checks if the parameter fit for the fsd request
        /// </summary>
        /// <returns>True if the request is correct</returns>
        protected virtual bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Write the given fsd type to the datagram
        /// </summary>
        protected void FillCmdCode()
        {
            //copy command code
            Buffer.BlockCopy(this.FunctionCode.PType_b, 0, this._Datagram, 0, 4);
        }

        /// <summary>
        /// Writes the length of the telegram in the datagram
        /// </summary>
        protected void FillLength()
        {
            //copy data length
            Buffer.BlockCopy(BitConverter.GetBytes(this._DataLength), 0, this._Datagram, 4, 4);
        }

        /// <summary>
        /// Writes the parameter for the request in datagram with the set order
        /// </summary>
        /// <param name="parameter">The parameter</param>
        /// <param name="order">The order of the parameter</param>
        protected void FillParameter(int parameter, int order)
        {
            //copy the parameter
            Buffer.BlockCopy(BitConverter.GetBytes(parameter), 0, this._Datagram, 8 + 4 * order, 4);
        }

        /// <summary>
        /// Construct the datagram for the request
        /// </summary>
        protected virtual void FillDatagram()
        {
            FillCmdCode();
            // Writes _DataLength, which counts only the parameter bytes: 4 for a 12-byte telegram,
            // 0 for header-only ones.
            FillLength();
        }
    }
}
