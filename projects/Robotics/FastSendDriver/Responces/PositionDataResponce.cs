/*
 * Decodes a POSD reply into a PositionData object. After the base class reads the header, the data
 * area is walked as 8-byte entries, each a 4-byte parameter code followed by a 4-byte value. The
 * code is resolved to an FSDParameter, which selects a handler from a shared static table; the
 * handler reads the value as an Int32 and writes it into the matching PositionData member. Entries
 * with no handler are traced as errors and skipped, so one unknown code does not stop the rest
 * from being read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FastSendDriver.Enumerations;
using System.Diagnostics;

namespace FastSendDriver.Responces
{
    public class PositionDataResponce : FSDResponseBase
    {
        /// <summary>
        /// Created fresh in the constructor; members whose parameter code never appears in the
        /// packet keep their PositionData defaults.
        /// </summary>
        public PositionData PositionData { get; set; }

        public PositionDataResponce(byte[] datagram)
            :base(datagram)
        {
            this.PositionData = new PositionData();

            // Reused across iterations; TryGetValue resets it to null on a miss, so a handler from
            // an earlier entry never runs for an unmatched one.
            Action<byte[], int, PositionData> action = null;
            FSDParameter param = null;

            // Walks the data area from offset 8 for _DataLength bytes. Example: _DataLength 24
            // gives i = 8, 16 and 24, three entries whose values sit at 12, 20 and 28, so the
            // datagram must be at least 32 bytes. A length that is not a multiple of 8, such as
            // 20, still starts an entry at 24 and reads past the declared data.
            for (int i = 8; i < this._DataLength + 8; i += 8)
            {
                // The parameter code is read in host byte order, unlike the function code, which
                // the base class reverses.
                param = GetParameter(datagram, i);

                PositionDataResponce.actionDict.TryGetValue(param, out action);

                // Handlers receive the offset of the value slot, four bytes after the code.
                if (action != null)
                    action.Invoke(datagram, i + 4, this.PositionData);
                else
                    Trace.TraceError("FSDClient: define action for the message with parameter code {0}", param);
            }
        }

        #region Actions

        /// <summary>
        /// Static and shared by every instance; filled on first use through actionDict.
        /// </summary>
        private static Dictionary<FSDParameter, Action<byte[], int, PositionData>> _ActionDict;

        private static Dictionary<FSDParameter, Action<byte[], int, PositionData>> actionDict
        {
            get
            {
                // Built once on the first access and reused afterwards, so all responses share the
                // same handler table.
                if (PositionDataResponce._ActionDict == null)
                {
                    // Maps each supported FSDParameter member to the handler that stores its
                    // value; codes absent here end in the trace branch of the constructor.
                    PositionDataResponce._ActionDict = new Dictionary<FSDParameter, Action<byte[], int, PositionData>>
                    {
                        { FSDParameter.X, ProcX },
                        { FSDParameter.Y, ProcY },
                        { FSDParameter.Z, ProcZ },
                        { FSDParameter.A, ProcA },
                        { FSDParameter.B, ProcB },
                        { FSDParameter.C, ProcC },
                        { FSDParameter.A1, ProcA1 },
                        { FSDParameter.A2, ProcA2 },
                        { FSDParameter.A3, ProcA3 },
                        { FSDParameter.A4, ProcA4 },
                        { FSDParameter.A5, ProcA5 },
                        { FSDParameter.A6, ProcA6 },
                        { FSDParameter.E1, ProcE1 },
                        { FSDParameter.E2, ProcE2 },
                        { FSDParameter.E3, ProcE3 },
                        { FSDParameter.E4, ProcE4 },
                        { FSDParameter.E5, ProcE5 },
                        { FSDParameter.E6, ProcE6 },
                        { FSDParameter.STATUS, ProcSTATUS },
                        { FSDParameter.COUNT, ProcCOUNT },
                        { FSDParameter.TICK, ProcTICK },
                        { FSDParameter.TIME, ProcTIME },
                        { FSDParameter.IOS, ProcIOS },
                        { FSDParameter.GPR, ProcGPR },
                        { FSDParameter.VAXIS, ProcVAXIS }
                    };
                }

                return PositionDataResponce._ActionDict;
            }
        }

        /// <summary>
        /// Each handler reads four bytes at position as a host-order Int32 and stores it unscaled;
        /// the coordinate and axis handlers below differ only in the target member.
        /// </summary>
        private static void ProcX(byte[] datagram, int position, PositionData positionData)
        {
            positionData.X = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcY(byte[] datagram, int position, PositionData positionData)
        {
            positionData.Y = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcZ(byte[] datagram, int position, PositionData positionData)
        {
            positionData.Z = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcA(byte[] datagram, int position, PositionData positionData)
        {
            positionData.A = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcB(byte[] datagram, int position, PositionData positionData)
        {
            positionData.B = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcC(byte[] datagram, int position, PositionData positionData)
        {
            positionData.C = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcA1(byte[] datagram, int position, PositionData positionData)
        {
            positionData.A1 = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcA2(byte[] datagram, int position, PositionData positionData)
        {
            positionData.A2 = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcA3(byte[] datagram, int position, PositionData positionData)
        {
            positionData.A3 = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcA4(byte[] datagram, int position, PositionData positionData)
        {
            positionData.A4 = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcA5(byte[] datagram, int position, PositionData positionData)
        {
            positionData.A5 = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcA6(byte[] datagram, int position, PositionData positionData)
        {
            positionData.A6 = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcE1(byte[] datagram, int position, PositionData positionData)
        {
            positionData.E1 = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcE2(byte[] datagram, int position, PositionData positionData)
        {
            positionData.E2 = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcE3(byte[] datagram, int position, PositionData positionData)
        {
            positionData.E3 = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcE4(byte[] datagram, int position, PositionData positionData)
        {
            positionData.E4 = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcE5(byte[] datagram, int position, PositionData positionData)
        {
            positionData.E5 = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcE6(byte[] datagram, int position, PositionData positionData)
        {
            positionData.E6 = BitConverter.ToInt32(datagram, position);
        }

        /// <summary>
        /// Status, Count, Tick, Time, GPR and Vaxis are stored as raw integers in the same way.
        /// </summary>
        private static void ProcSTATUS(byte[] datagram, int position, PositionData positionData)
        {
            positionData.Status = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcCOUNT(byte[] datagram, int position, PositionData positionData)
        {
            positionData.Count = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcTICK(byte[] datagram, int position, PositionData positionData)
        {
            positionData.Tick = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcTIME(byte[] datagram, int position, PositionData positionData)
        {
            positionData.Time = BitConverter.ToInt32(datagram, position);
        }

        /// <summary>
        /// The only handler that does not store the integer directly: it wraps it in an
        /// IOStatusRegister.
        /// </summary>
        private static void ProcIOS(byte[] datagram, int position, PositionData positionData)
        {
            positionData.IOS = new IOStatusRegister(BitConverter.ToInt32(datagram, position));
        }

        private static void ProcGPR(byte[] datagram, int position, PositionData positionData)
        {
            positionData.GPR = BitConverter.ToInt32(datagram, position);
        }

        private static void ProcVAXIS(byte[] datagram, int position, PositionData positionData)
        {
            positionData.Vaxis = BitConverter.ToInt32(datagram, position);
        }

        #endregion Actions

        #region Statics

        /// <summary>
        /// Reads the 4-byte code at position in host byte order and resolves it through
        /// FSDParameter.GetFrom, whose result is the key looked up in actionDict.
        /// </summary>
        private FSDParameter GetParameter(byte[] data, int position)
        {
            return FSDParameter.GetFrom(FSDResponseBase.GetInt(FSDResponseBase.GetBytes(4, data, position), false));
        }

        #endregion
    }
}
