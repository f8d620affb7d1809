/*
 * Keeps a passive mirror of the scanner's state from the datagrams handed to ParseIngoingCommand,
 * which picks a handler by packet type. Each handler decodes the matching response and stores its
 * values in the properties. Unlike FSDClient, it sends no requests and signals no waiters, so
 * values change only when a message arrives. Each property stays null until its first message.
 * Scan start and stop messages also set the inherited Active flag.
 */
using FastSendDriver.Enumerations;
using FastSendDriver.Responces;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FastSendDriver
{
    public class FSDState : StateBase
    {
        #region Attributes

        /// <summary>
        /// Built lazily by actionDict on the first parse and reused afterwards.
        /// </summary>
        Dictionary<Packettype, Action<byte[]>> _ActionDict;

        #endregion
        #region State properties

        public FSDRate Rate 
        { 
            get; 
            private set; 
        }
        
        public FSDMode Mode 
        { 
            get;
            private set; 
        }

        public int? RasterSize { get; private set; }
        
        public int? AdjustmentFactor { get; private set; }

        public int? ScanOnTimestamp { get; private set; }

        public int? ScanOffTimestamp { get; private set; }

        public string Version { get; private set; }

        public PositionData PositionData
        {
            get;
            private set;
        }

        #endregion

        #region Incoming messages/actions

        public void ParseIngoingCommand(byte[] datagram)
        {
            // Packet types without a handler are logged and otherwise ignored, which leaves every
            // property unchanged.
            Action<byte[]> action = null;
            Packettype ptype = FSDClient.GetPackettype(datagram);
            actionDict.TryGetValue(ptype, out action);

            if (action != null)
            {
                action(datagram);
                // Returns here so that a handled message is not also reported as missing its
                // action.
                return;
            }
            Trace.TraceError("FSDState: define action for the message with function code {0}", ptype);
        }

        /// <summary>
        /// Each entry routes one packet type to the handler that decodes it. A packet type needs an
        /// entry here before its messages can update state.
        /// </summary>
        Dictionary<Packettype, Action<byte[]>> actionDict
        {
            get
            {
                if (_ActionDict == null)
                {
                    _ActionDict = new Dictionary<Packettype, Action<byte[]>>()
                    {
                        { Packettype.ISCR, ProcISCR },
					    { Packettype.IMOD, ProcIMOD },
					    { Packettype.IGRD, ProcIGRD },
					    { Packettype.IADJ, ProcIADJ },	
					    { Packettype.SCN1, ProcSCN1 },
                        { Packettype.SCN0, ProcSCN0 },
                        { Packettype.VERS, ProcVERS },
                        { Packettype.POSD, ProcPOSD },
                    };
                }
                return _ActionDict;
            }
        }

        void ProcISCR(byte[] datagram)
        {
            SamplingRateResponce resp = new SamplingRateResponce(datagram);
            Rate = resp.Rate;
            Trace.TraceInformation("FSDState: rate = {0}", Rate);
        }

        void ProcIMOD(byte[] datagram)
        {
            ModeResponce resp = new ModeResponce(datagram);
            Mode = resp.Mode;
            Trace.TraceInformation("FSDState: Mode = {0}", Mode);
        }

        void ProcIGRD(byte[] datagram)
        {
            var resp = new RasterSizeResponce(datagram);
            RasterSize = resp.Raster;
            Trace.TraceInformation("FSDState: raster size = {0}", RasterSize);
        }

        void ProcIADJ(byte[] datagram)
        {
            var resp = new AdjustmentFactorResponce(datagram);
            AdjustmentFactor = resp.Adjustment;
            Trace.TraceInformation("FSDState: adjustment = {0}", AdjustmentFactor);
        }

        void ProcSCN1(byte[] datagram)
        {
            var resp = new ScanOnResponce(datagram);
            ScanOnTimestamp = resp.TimeStamp;
            // A new scan clears the stop time of the previous one, so that an old stop time is not
            // read as belonging to this scan.
            ScanOffTimestamp = null;
            Active = true;
            Trace.TraceInformation("FSDState: scan started (start timestamp = {0})", ScanOnTimestamp);
        }

        void ProcSCN0(byte[] datagram)
        {
            var resp = new ScanOffResponce(datagram);
            // ScanOnTimestamp is kept, so after a stop both the start and stop time of the last
            // scan can be read.
            ScanOffTimestamp = resp.TimeStamp;
            Active = false;
            Trace.TraceInformation("FSDState: scan finished (start timestamp {0}, stop timestamp {1}) = {0}", ScanOnTimestamp, ScanOffTimestamp);
        }

        void ProcVERS(byte[] datagram)
        {
            var resp = new VersionResponce(datagram);
            Version = string.Format("{0}.{1}:{2}", resp.Major, resp.Minor, resp.Build);
            Trace.TraceInformation("FSDState: version = {0}", Version);
        }

        void ProcPOSD(byte[] datagram)
        {
            var resp = new PositionDataResponce(datagram);
            // Replaces the whole snapshot each time, and earlier position data is not kept.
            PositionData = resp.PositionData;
        }

        #endregion

    } // EOC
}
