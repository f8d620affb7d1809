/*
 * Drives a TRG0314 controller through a TCP command channel (_Commander) and a data channel
 * (_DataListener). Each command goes through SendCommand, which sends the bytes and then blocks
 * for up to 500 ms on an AutoResetEvent keyed by the command's complex-command string. Answers
 * arrive in _Commander_OnPacketReceived and are routed through actionDict to a Proc handler, which
 * parses the parameter into a cache field and signals that event, so a getter reads its field only
 * after its query has been answered or has timed out. Start and stop methods keep local active
 * flags, and Disconnect uses those flags to stop modules before it closes the channels. Connect
 * must run first; until then SendCommand only logs an error and sends nothing.
 */
using Trg0314.Communication;
using Trg0314.Converters;
using Trg0314.Module.Comm.Parameter;
using Trg0314.Module.Ctp.Command;
using Trg0314.Module.Ctp.Parameter;
using Trg0314.Module.Ctpp.Command;
using Trg0314.Module.Ctpp.Parameter;
using Trg0314.Module.Fsd.Command;
using Trg0314.Module.Fsd.Parameter;
using Trg0314.Module.Gpio.Command;
using Trg0314.Module.Pt.Command;
using Trg0314.Module.Qei.Command;
using Trg0314.Module.Qei.Parameter;
using Trg0314.Module.Raster.Command;
using Trg0314.Module.Raster.Parameter;
using FastSendDriver;
using FastSendDriver.Requests;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Trg0314
{
    /// <summary>
    /// Owns one Commander and one DataListener for its whole lifetime. It caches device parameters
    /// in nullable or plain fields that only the answer handlers and some setters write.
    /// </summary>
    public class Trg0314Client : IDisposable
    {
        #region : Поля Подключения :

        private Commander _Commander; // отвечат за соединение с TCP портом (для передачи управляющих команд)
        private DataListener _DataListener; // отвечат за соединение с UDP портом (для получения информации от частот процессора)
        /// <summary>
        /// Scratch byte shared by all sixteen address-byte queries (IP, FSD IP, mask and gateway,
        /// four each). ProcIpAddrByte writes it when an answer arrives, and each address getter
        /// copies it right after the matching SendCommand returns. If an answer does not arrive
        /// within the wait, the getter copies the byte left over from the previous answer.
        /// </summary>
        private byte _IpAddrByte;

        #endregion

        #region : Свойства : Подключения :

        /// <summary>
        /// IP адрес TRG0314
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// TCP-порт для соединения с TRG0314 и передачи управляющих команд
        /// </summary>
        public int CommandPort { get; set; }
        /// <summary>
        /// UDP-порт для соединения с TRG0314 и получения информации от частот процессора
        /// </summary>
        public int DataPort { get; set; }

        /// <summary>
        /// Состояние подключения
        /// </summary>
        public bool Connected { get; private set; }
        #endregion

        #region : Свойства : Сообщение об ошибке :

        /// <summary>
        /// Raised with a text message when an answer has no handler, a handler throws, or a command
        /// gets no answer within its wait time.
        /// </summary>
        public event Action<string> ErrorOccured;

        /// <summary>
        /// Wraps the event call in a try block so that a throwing subscriber cannot break answer
        /// processing or SendCommand. The subscriber's exception is only traced.
        /// </summary>
        void RiseErrorOccured(string errorMessage)
        {
            try
            {
                if (ErrorOccured != null) ErrorOccured(errorMessage);
            }
            catch (Exception ex)
            {
                Trace.TraceError("An exception occured on error reporting: {0}", ex.Message);
            }
        }

        #endregion

        #region : Свойства : Состояния :

        /// <summary>
        /// Состояние Fsd устройства
        /// </summary>
        public FSDState FsdState { get; private set; }
        /// <summary>
        /// Состояние Ctp
        /// </summary>
        public bool CtpActive { get; private set; }
        /// <summary>
        /// Состояние Qei
        /// </summary>
        public bool QeiActive { get; private set; }
        /// <summary>
        /// Состояние Ctpp
        /// </summary>
        public bool CtppActive { get; private set; }
        /// <summary>
        /// Состояние Pt
        /// </summary>
        public bool PtActive { get; private set; }
        /// <summary>
        /// Состояние Fsd
        /// </summary>
        public bool FsdActive { get; private set; }

        #endregion

        #region : Поля : Comm :

        /// <summary>
        /// Last known address and port values. The address fields are written by their property
        /// getters and setters. The port fields are written by the answer handlers and by the port
        /// setters. Setters compare against these fields to skip resending an unchanged value.
        /// </summary>
        private System.Net.IPAddress _CommIP = null;
        private System.Net.IPAddress _CommFsdIp = null;
        private System.Net.IPAddress _CommMask = null;
        private System.Net.IPAddress _CommGateway = null;
        private ushort _CommDataPort = 0;
        private ushort _CommLandaliaPort = 0;
        private ushort _CommCmdPort = 0;
        private ushort _CommFsdLocalPort = 0;
        private ushort _CommFsdRemotePort = 0;

        #endregion

        #region : Поля : Ctp :

        /// <summary>
        /// CTP parameter caches. Null means the value has not been read yet, so the getter queries
        /// the device. Once a value is set, the getter returns it without any traffic. The setters
        /// never write these fields; only the matching Proc handler does, from the device's answer.
        /// </summary>
        private uint? _CtpPrr = null;
        private uint? _CtpMode = null;
        private uint? _CtpPacketIdIncr = null;
        private ulong? _CtpPacketIdStart = null;
        private uint? _CtpWaitForLandalia = null;
        private long? _CtpShift = null;
        private long? _CtpDelay = null;
        private uint? _CtpSkipPoints = null;

        #endregion

        #region : Поля : Fsd :

        /// <summary>
        /// Written only by ProcFsdMode. The FsdMode getter queries the device on every call
        /// regardless of this value.
        /// </summary>
        private uint? _FsdMode = null;

        #endregion

        #region : Поля : Raster :

        /// <summary>
        /// Written only by ProcRasterI and ProcRasterK. Both getters query the device on every
        /// call.
        /// </summary>
        private uint? _RasterI = null;
        private uint? _RasterK = null;

        #endregion

        #region : Поля : Ctpp :

        /// <summary>
        /// CTPP parameter caches with the same null-means-unread rule as the CTP fields.
        /// </summary>
        private uint? _CtppPrr = null;
        private uint? _CtppPtOffset = null;

        #endregion

        #region : Поля : ждать ответ от TRG0314

        /// <summary>
        /// Cоздаётся по WaitHandle-объекту для каждой (полной) команды, введенной пользователем
        /// </summary>
        private Dictionary<string, AutoResetEvent> _WaitDict = new Dictionary<string, AutoResetEvent>();

        #endregion

        #region : Конструктор :

        public Trg0314Client()
        {
            // A fresh client reports every module as inactive. The flags change only through the
            // Start/Stop methods, not from device answers.
            Connected = false;
            FsdState = new FSDState();
            FsdActive = false;
            PtActive = false;
            CtpActive = false;
            QeiActive = false;
            CtppActive = false;

            // Both transports are created once here and reused by every later Connect and
            // Disconnect. Connect only opens them; it never replaces them.
            _Commander = new Commander();
            _DataListener = new DataListener();
        }

        #endregion

        #region : Методы :

        #region : Соединение :

        /// <summary>
        /// Установка соединения с TRG0314
        /// </summary>
        public void Connect()
        {
            // Reconnecting first runs the full Disconnect, which sends stop commands for every
            // module whose flag is set and then closes both channels.
            if(Connected) Disconnect();

            Trace.TraceInformation("Trg0314Client: connecting");

            _Commander.OnPacketReceived -= _Commander_OnPacketReceived; // still subscribed when a connect before failed
            _DataListener.OnPacketReceived -= _DataListener_OnPacketReceived;
            _Commander.OnPacketReceived += _Commander_OnPacketReceived;
            _DataListener.OnPacketReceived += _DataListener_OnPacketReceived;

            // The command channel is opened before the data channel. Connected becomes true only
            // if both calls return, so a throw from either leaves Connected false.
            _Commander.Connect(IP, CommandPort);
            _DataListener.Connect(IP, DataPort);
            Connected = true;
        }

        /// <summary>
        /// Data-channel messages are not parsed here. They are passed unchanged to OnPacketReceived
        /// subscribers.
        /// </summary>
        private void _DataListener_OnPacketReceived(Trg0314DataMessage message) { RiseOnPacketReceived(message); }
        /// <summary>
        /// OnPacketReceived carries data-channel messages. OnCommandAnswerReceived carries every
        /// command-channel answer after internal handling, including answers that failed.
        /// </summary>
        public event Action<Trg0314DataMessage> OnPacketReceived;
        public event Action<Trg0314CommandMessage> OnCommandAnswerReceived;

        void RiseOnPacketReceived(Trg0314DataMessage packet)
        {
            if (OnPacketReceived != null) OnPacketReceived(packet);
        }

        /// <summary>
        /// Receives each answer on the command channel. The lookup uses message.ComplexCommand, the
        /// same key SendCommand waits on, so the handler's call to Set releases the matching
        /// waiter.
        /// </summary>
        private void _Commander_OnPacketReceived(Trg0314CommandMessage message)
        {
            Action<Trg0314CommandMessage> act = null;

            // TryGetValue leaves act null for an unknown key. The next step then turns that into
            // an exception that the catch below reports.
            actionDict.TryGetValue(message.ComplexCommand, out act);

            try
            {
                // Handlers throw when the status is not OK or the parameter does not convert. In
                // those cases Set is never called, so the waiting SendCommand also reports a
                // timeout after 500 ms.
                if (act != null) act(message);
                else throw new Exception(string.Format("Trg0314Client: define action for the message {0}", message.ComplexCommand));
            }
            catch (Exception ex)
            {
                RiseErrorOccured(ex.Message);
                Trace.TraceError(ex.Message);
            }

            // Raised even when handling failed, so subscribers see raw answers that had no handler
            // or a bad status.
            if (OnCommandAnswerReceived != null)
                OnCommandAnswerReceived(message);
        }

        /// <summary>
        /// Разрыв соединения с TRG0314
        /// </summary>
        public void Disconnect()
        {
            Trace.TraceInformation("Trg0314Client: disconnecting");
            if(FsdState.Active)
                FsdCommand(new ScanOffRequest());
            if(FsdActive)
                FsdStop();
            if(CtpActive)
                CtpStop();
            if(CtppActive)
                CtppDebugStop();
            if(PtActive)
                PtStop();

            // Handlers are removed right after the command channel closes. A late answer that is
            // still in flight can therefore still reach _Commander_OnPacketReceived.
            _Commander.Disconnect();
            _Commander.OnPacketReceived -= _Commander_OnPacketReceived;
            _DataListener.OnPacketReceived -= _DataListener_OnPacketReceived;
            _DataListener.Disconnect();
            Connected = false;
        }

        /// <summary>
        /// Tрова на доступность Trg0314
        /// </summary>
        public bool IsReachable()
        {
            // The && short-circuits: the data port is probed only when the command port answered.
            // Both probes are TCP connects, so the worst case is about two seconds.
            return IsReachable(IP, CommandPort) && IsReachable(IP, DataPort);
        }

        /// <summary>
        /// Opens a throwaway TcpClient and counts the host as reachable only if the connect both
        /// finishes within one second and EndConnect does not throw.
        /// </summary>
        private bool IsReachable(string ip, int port)
        {
            Trace.TraceInformation(String.Format("Trg0314Client: reachability checking of the host {0}:{1}", ip, port));

            TcpClient cl = new TcpClient();
            Trace.TraceInformation(String.Format("Trg0314Client: connecting to the host {0}:{1}", ip, port));
            var res = cl.BeginConnect(ip, port, null, null);
            // WaitOne only tells whether the attempt finished in time. A refused connection also
            // completes quickly, which is why EndConnect is checked below.
            var success = res.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(1000));
            if (!success)
            {
                Trace.TraceWarning(String.Format("Trg0314Client: the host {0}:{1} is unreachable",
                                                        ip, port));
                cl.Close();
                return false;
            } 
            else
            {
                Trace.TraceInformation(String.Format("Trg0314Client: end connect to the host {0}:{1}",
                                                        ip, port));

                try 
                { 
                    // EndConnect throws the socket error if the connect failed, for example when
                    // it was refused. That path closes the client and returns false.
                    cl.EndConnect(res); 
                    cl.Close();
                } 
                catch(Exception ex)
                {
                    Trace.TraceWarning(String.Format("Trg0314Client: exception by reachability test: {0}", ex));
                    cl.Close();
                    return false;
                }
                Trace.TraceInformation(String.Format("Trg0314Client: the host {0}:{1} is reachable",
                                                            ip, port));
                return true;
            }
            
        }
        #endregion

        #region : IP адрес контроллера :
        /// <summary>
        /// IP-адрес TRG0314
        /// </summary>
        public System.Net.IPAddress CommIP
        {
            // Reads the address one octet at a time. Each query blocks in SendCommand until
            // ProcIpAddrByte has stored its octet, so the four queries must stay in this order
            // with the copy right after each one. The result is also cached in _CommIP for the
            // setter's equality check.
            get
            {
                var ip = new byte[4];

                SendCommand(new Trg0314CommIp1());
                ip[0] = _IpAddrByte;

                SendCommand(new Trg0314CommIp2());
                ip[1] = _IpAddrByte;

                SendCommand(new Trg0314CommIp3());
                ip[2] = _IpAddrByte;

                SendCommand(new Trg0314CommIp4());
                ip[3] = _IpAddrByte;

                // The IPAddress(byte[]) constructor treats the four bytes as an IPv4 address in
                // network order, with index 0 as the first octet.
                _CommIP = new System.Net.IPAddress(ip);

                return _CommIP;
            }
            set
            {
                // Skips all traffic when the value equals the last address read or written. A null
                // value passes this check and then throws on GetAddressBytes.
                if (_CommIP != null && _CommIP.Equals(value)) return;

                // Octet n of the address goes to command n. For an address with bytes b0 b1 b2 b3,
                // Ip1 carries b0 and Ip4 carries b3.
                var ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommIp1(ip[0]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommIp2(ip[1]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommIp3(ip[2]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommIp4(ip[3]));

                // The cache is updated whether or not the four commands were answered, because
                // SendCommand reports failures only through ErrorOccured.
                _CommIP = value;
            }
        }
        #endregion

        #region : IP Fsd контроллера :
        /// <summary>
        /// IP-адрес для FSD-контроллера
        /// </summary>
        public System.Net.IPAddress CommFsdIp
        {
            // Same four-step octet read as CommIP, using the FSD IP commands and the shared
            // _IpAddrByte.
            get
            {
                var ip = new byte[4];

                SendCommand(new Trg0314CommFsdIp1());
                ip[0] = _IpAddrByte;

                SendCommand(new Trg0314CommFsdIp2());
                ip[1] = _IpAddrByte;

                SendCommand(new Trg0314CommFsdIp3());
                ip[2] = _IpAddrByte;

                SendCommand(new Trg0314CommFsdIp4());
                ip[3] = _IpAddrByte;

                _CommFsdIp = new System.Net.IPAddress(ip);

                return _CommFsdIp;
            }
            set
            {
                // Same rules as the CommIP setter: skip if the value equals the cache, send the
                // octets in order, then cache the value.
                if (_CommFsdIp != null && _CommFsdIp.Equals(value)) return;

                var ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommFsdIp1(ip[0]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommFsdIp2(ip[1]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommFsdIp3(ip[2]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommFsdIp4(ip[3]));

                _CommFsdIp = value;
            }
        }
        #endregion

        #region : Маска подсети для IP адреса контроллера :
        /// <summary>
        /// Маска подсети для IP-адреса TRG0314
        /// </summary>
        public System.Net.IPAddress CommMask
        {
            // Subnet mask read octet by octet through the Sn commands, with the same ordering rule
            // as CommIP.
            get
            {
                var ip = new byte[4];

                SendCommand(new Trg0314CommSn1());
                ip[0] = _IpAddrByte;

                SendCommand(new Trg0314CommSn2());
                ip[1] = _IpAddrByte;

                SendCommand(new Trg0314CommSn3());
                ip[2] = _IpAddrByte;

                SendCommand(new Trg0314CommSn4());
                ip[3] = _IpAddrByte;

                _CommMask = new System.Net.IPAddress(ip);

                return _CommMask;
            }
            set{
                // Same skip-send-cache sequence as the other address setters.
                if (_CommMask != null && _CommMask.Equals(value)) return;

                var ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommSn1(ip[0]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommSn2(ip[1]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommSn3(ip[2]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommSn4(ip[3]));

                _CommMask = value;
            }
        }
        #endregion

        #region : Шлюз для IP адреса контроллера :
        /// <summary>
        /// Шлюз для IP-адреса TRG0314
        /// </summary>
        public System.Net.IPAddress CommGateway
        {
            // Gateway read octet by octet through the Gw commands, with the same ordering rule as
            // CommIP.
            get
            {
                var ip = new byte[4];

                SendCommand(new Trg0314CommGw1());
                ip[0] = _IpAddrByte;

                SendCommand(new Trg0314CommGw2());
                ip[1] = _IpAddrByte;

                SendCommand(new Trg0314CommGw3());
                ip[2] = _IpAddrByte;

                SendCommand(new Trg0314CommGw4());
                ip[3] = _IpAddrByte;

                _CommGateway = new System.Net.IPAddress(ip);

                return _CommGateway;
            }
            set
            {
                // Same skip-send-cache sequence as the other address setters.
                if (_CommGateway != null && _CommGateway.Equals(value)) return;

                var ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommGw1(ip[0]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommGw2(ip[1]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommGw3(ip[2]));

                ip = value.GetAddressBytes();
                SendCommand(new Trg0314CommGw4(ip[3]));

                _CommGateway = value;
            }
        }
        #endregion

        #region : Порт для кука контроллера :
        /// <summary>
        /// Порт, который используется контрллером для получения пакетов от landalia
        /// </summary>
        public ushort CommLandaliaPort
        {
            // Unlike the CTP parameters, the port getters query the device on every read. The
            // value returned is whatever ProcCommLandaliaPort stored, or the previous value if no
            // answer came within the wait.
            get
            {
                SendCommand(new Trg0314CommLandaliaPort());
                return _CommLandaliaPort;
            }
            set
            {
                // The setter writes the field itself after sending, and the answer handler may
                // overwrite it with the parameter the device returns.
                if (_CommLandaliaPort == value) return;

                SendCommand(new Trg0314CommLandaliaPort(value));
                _CommLandaliaPort = value;
            }
        }
        #endregion

        #region : Порт для данных контроллера :
        /// <summary>
        /// Порт, который используется контрллером для отправки пакетов по сети
        /// </summary>
        public ushort CommDataPort
        {
            // Queries on every read and returns the value stored by ProcCommDataPort.
            get
            {
                SendCommand(new Trg0314CommDataPort());
                return _CommDataPort;
            }

            set
            {
                if (_CommDataPort == value) return;

                SendCommand(new Trg0314CommDataPort(value));
                _CommDataPort = value;
            }
        }
        #endregion

        #region : Порт для команд контроллера :
        /// <summary>
        /// Порт, который используется контрллером для получения команд
        /// </summary>
        public ushort CommCmdPort
        {
            // The command-port value travels in the LanPort command; ProcCommCmdPort stores its
            // answer.
            get
            {
                SendCommand(new Trg0314CommLanPort());
                return _CommCmdPort;
            }

            set
            {
                if (_CommCmdPort == value) return;

                SendCommand(new Trg0314CommLanPort(value));
                _CommCmdPort = value;
            }
        }
        #endregion

        #region : Локальный(свой) порт для FSD команд контроллера :
        /// <summary>
        /// Локальный(свой) порт для FSD-команд, который используется контрллером для отправки пакетов
        /// </summary>
        public ushort CommFsdLocalPort
        {
            // Queries on every read and returns the value stored by ProcCommFsdLocalPort.
            get
            {
                SendCommand(new Trg0314CommLocalFsdPort());
                return _CommFsdLocalPort;
            }

            set
            {
                if (_CommFsdLocalPort == value) return;

                SendCommand(new Trg0314CommLocalFsdPort(value));
                _CommFsdLocalPort = value;
            }
        }
        #endregion

        #region : Удаленный(чужой) порт для FSD команд контроллера :
        /// <summary>
        /// Удаленный(чужой) порт для FSD-команд, который используется контрллером для отправки пакетов
        /// </summary>
        public ushort CommFsdRemotePort
        {
            // Queries on every read and returns the value stored by ProcCommFsdRemotePort.
            get
            {
                SendCommand(new Trg0314CommRemoteFsdPort());
                return _CommFsdRemotePort;
            }

            set
            {
                if (_CommFsdRemotePort == value) return;

                SendCommand(new Trg0314CommRemoteFsdPort(value));
                _CommFsdRemotePort = value;
            }
        }
        #endregion

        /// <summary>
        /// Запуск CTP
        /// </summary>
        public void CtpStart()
        {
            // The command is sent only on an inactive-to-active change, so repeated calls send
            // nothing. The flag is set even if SendCommand could not send, so it records what was
            // requested rather than what the device confirmed.
            if (!CtpActive)
            {
                var command = new Trg0314CtpStart();
                SendCommand(command);
            }
            CtpActive = true;
        }

        /// <summary>
        /// Остановка CTP
        /// </summary>
        public void CtpStop()
        {
            // Sends the stop only when the flag says active; Disconnect relies on this flag to
            // decide what to stop.
            if (CtpActive)
            {
                var command = new Trg0314CtpStop();
                SendCommand(command);
            }
            CtpActive = false;
        }

        /// <summary>
        /// Сброс CTP
        /// </summary>
        public void CtpReset()
        {
            // Sent on every call. It does not change CtpActive or any cached CTP parameter.
            var command = new Trg0314CtpReset();
            SendCommand(command);
        }

        #region : Изменение устройства Gpio :

        /// <summary>
        /// Функция изменения состояния устройства Gpio
        /// </summary>
        /// <param name="gpioNum">Номер устройства GPIO. Допустимо: 0-7</param>
        /// <param name="set">true - включить, false - выключить</param>
        public void GpioChange(int gpioNum, bool set)
        {
            // The cast lets the conditional operator choose between the two command types. gpioNum
            // is passed to the constructors as given. The answers are matched through keys built
            // with channel 0 in actionDict, while the wait uses the key of the command actually
            // sent.
            var command = set ? (Trg0314CommandBase)new Trg0314GpioSet(gpioNum) : new Trg0314GpioClear(gpioNum);
            SendCommand(command);
        }
        #endregion
        
        #region : Команды : Ctp : Parameter :
        /// <summary>
        /// Период выдачи пакетов CTP. Кратно 32нс.
        /// </summary>
        public uint? CtpPrr
        {
            set
            {
                // Setting a value equal to the cache, including null while the cache is still
                // null, sends nothing. After a send, the cache holds whatever ProcCtpPrr parsed
                // from the answer, not the value passed in here.
                if (_CtpPrr == value) return;

                var par = new Trg0314CtpPrr(value);
                SendCommand(par);
            }
            get
            {
                // Once any answer has filled the cache, reads no longer reach the device. A change
                // made outside this client is therefore not seen.
                if (_CtpPrr != null) return _CtpPrr;

                var par = new Trg0314CtpPrr();
                SendCommand(par);

                // Null here means the query failed or was not answered within 500 ms.
                return _CtpPrr;
            }
        }

        /// <summary>
        /// Режим переключения сети
        /// </summary>
        public uint? CtpMode
        {
            set
            {
                if (_CtpMode == value) return;

                var par = new Trg0314CtpMode(value);
                SendCommand(par);
            }
            get
            {
                // Same cache-first rule as CtpPrr; ProcCtpMode fills the field.
                if (_CtpMode != null) return _CtpMode;

                var par = new Trg0314CtpMode();
                SendCommand(par);

                return _CtpMode;
            }
        }

        /// <summary>
        /// Инкремент id времени выдачи. Пропуск PacketIdIncr.
        /// </summary>
        public uint? CtpPacketIdIncr
        {
            set
            {
                if (_CtpPacketIdIncr == value) return;

                var par = new Trg0314CtpPacketIdIncr(value);
                SendCommand(par);
            }
            get
            {
                // Same cache-first rule; ProcCtpPacketIdIncr fills the field.
                if (_CtpPacketIdIncr != null) return _CtpPacketIdIncr;

                var par = new Trg0314CtpPacketIdIncr();
                SendCommand(par);

                return _CtpPacketIdIncr;
            }
        }

        /// <summary>
        /// Начальное время выдачи
        /// </summary>
        public ulong? CtpPacketIdStart
        {
            set
            {
                if (_CtpPacketIdStart == value) return;

                var par = new Trg0314CtpPacketIdStart(value);
                SendCommand(par);
            }
            get
            {
                // Same cache-first rule, held as a 64-bit value; ProcCtpPacketIdStart parses it
                // with ToUInt64.
                if (_CtpPacketIdStart != null) return _CtpPacketIdStart;

                var par = new Trg0314CtpPacketIdStart();
                SendCommand(par);

                return _CtpPacketIdStart;
            }
        }

        /// <summary>
        /// Кол-во проходов петли для выдачи пакета управления landalia
        /// </summary>
        public uint? CtpWaitForLandalia
        {
            set
            {
                if (_CtpWaitForLandalia == value) return;

                var par = new Trg0314CtpWaitForLandalia(value);
                SendCommand(par);
            }
            get
            {
                // Same cache-first rule; ProcCtpWaitForLandalia fills the field.
                if (_CtpWaitForLandalia != null) return _CtpWaitForLandalia;

                var par = new Trg0314CtpWaitForLandalia();
                SendCommand(par);

                return _CtpWaitForLandalia;
            }
        }

        /// <summary>
        /// Коррекция id (когда id=1, а мы знаем, что im=n, то мы сходим на больший шаг по длине, чтобы догнать синхронизацию)
        /// </summary>
        public long? CtpShift
        {
            set
            {
                if (_CtpShift == value) return;

                var par = new Trg0314CtpShift(value);
                SendCommand(par);
            }
            get
            {
                // Signed, so negative corrections can be stored; ProcCtpShift parses with ToInt64.
                if (_CtpShift != null) return _CtpShift;

                var par = new Trg0314CtpShift();
                SendCommand(par);

                return _CtpShift;
            }
        }

        /// <summary>
        /// Задержка выдачи CTP относительно QEI
        /// </summary>
        public long? CtpDelay
        {
            set
            {
                if (_CtpDelay == value) return;

                var par = new Trg0314CtpDelay(value);
                SendCommand(par);
            }
            get
            {
                // Signed like CtpShift; ProcCtpDelay parses with ToInt64.
                if (_CtpDelay != null) return _CtpDelay;

                var par = new Trg0314CtpDelay();
                SendCommand(par);

                return _CtpDelay;
            }
        }

        /// <summary>
        /// Кол-во точек, пропускаемых с начала обработки QEI
        /// </summary>
        public uint? CtpSkipPoints
        {
            set
            {
                if (_CtpSkipPoints == value) return;

                var par = new Trg0314CtpSkipPoints(value);
                SendCommand(par);
            }
            get
            {
                // Same cache-first rule; ProcCtpSkipPoints fills the field.
                if (_CtpSkipPoints != null) return _CtpSkipPoints;

                var par = new Trg0314CtpSkipPoints();
                SendCommand(par);

                return _CtpSkipPoints;
            }
        }
        #endregion

        #region : Команды : Qei :
        /// <summary>
        /// Запуск QEI
        /// </summary>
        public void QeiStart()
        {
            // Same transition-only send as CtpStart. Note that QeiActive is read nowhere else in
            // this class.
            if (!QeiActive)
            {
                var command = new Trg0314QeiStart();
                SendCommand(command);
            }
            QeiActive = true;
        }

        /// <summary>
        /// Остановка QEI
        /// </summary>
        public void QeiStop()
        {
            if (QeiActive)
            {
                var command = new Trg0314QeiStop();
                SendCommand(command);
            }
            QeiActive = false;
        }

        /// <summary>
        /// Сброс QEI
        /// </summary>
        public void QeiReset()
        {
            // Sent on every call; QeiActive is left unchanged.
            var command = new Trg0314QeiReset();
            SendCommand(command);
        }
        #endregion

        #region : Команды Qei Parameter :
        /// <summary>
        /// Кол-во проходов петли для заполнения b-буфера. Может быть 0.
        /// </summary>
        public uint? QeiSkipPoints
        {
            set
            {
                // The backing field _QeiSkipPoints is declared further down. It follows the same
                // null-means-unread rule as the CTP caches.
                if (_QeiSkipPoints == value) return;

                var par = new Trg0314QeiSkipPoints(value);
                SendCommand(par);
            }
            get
            {
                if (_QeiSkipPoints != null) return _QeiSkipPoints;

                var par = new Trg0314QeiSkipPoints();
                SendCommand(par);

                return _QeiSkipPoints;
            }
        }
        #endregion

        /// <summary>
        /// Запуск PT
        /// </summary>
        public void PtStart()
        {
            // Same transition-only send as CtpStart; Disconnect sends PtStop when PtActive is set.
            if (!PtActive)
            {
                var command = new Trg0314PtStart();
                SendCommand(command);
            }
            PtActive = true;
        }

        /// <summary>
        /// Остановка PT
        /// </summary>
         public void PtStop()
         {
             if (PtActive)
             {
                 var command = new Trg0314PtStop();
                 SendCommand(command);
             }
             PtActive = false;
         }

        #region : Команды : FSD :
        /// <summary>
        /// Запуск FSD
        /// </summary>
        public void FsdStart()
        {
            // Same transition-only send; the flag is independent of FsdState, which is filled from
            // device answers.
            if (!FsdActive)
            {
                var command = new Trg0314FsdStart();
                SendCommand(command);
            }
            FsdActive = true;
        }

        /// <summary>
        /// Остановка FSD
        /// </summary>
        public void FsdStop()
        {
            if (FsdActive)
            {
                var command = new Trg0314FsdStop();
                SendCommand(command);
            }
            FsdActive = false;
        }

        public void FsdCommand(RequestCommandBase fsdCommand)
        {
            // Forwards a FastSendDriver request through the controller. Its datagram bytes are
            // turned into a hex string and carried as the parameter of an FsdSend command, so it
            // travels over the TCP command channel.
            Trace.TraceInformation("Trg0314Client: fsd >>> {0}", fsdCommand.ToString());

            var buff = fsdCommand.GetDatagram();
            var hs = StringByteConverter.ByteArrayToHexString(buff);

            var command = new Trg0314FsdSend(hs);
            // ProcFsdSend only checks the status of this answer. Any reply content comes in as a
            // separate FsdAnswer message, which ProcFsdAnswer parses into FsdState.
            SendCommand(command);
        }
        #endregion

        #region : Команды : Fsd : Parameter :
        /// <summary>
        /// Режим показа ответов от TRG
        /// </summary>
        public uint? FsdMode
        {
            set
            {
                // Unlike the CTP parameters, there is no equality check: every set sends a
                // command.
                var par = new Trg0314FsdMode(value);
                SendCommand(par);
            }
            get
            {
                // Always queries, then returns what ProcFsdMode stored. If no answer came, this is
                // the previous value or null.
                var par = new Trg0314FsdMode();
                SendCommand(par);

                return _FsdMode;
            }
        }
        #endregion

        public void RasterReset()
        {
            // Sent on every call and does not touch the cached RasterI or RasterK.
            var command = new Trg0314RasterReset();
            SendCommand(command);
        }

        #region : Команды : Raster : Parameter :
        /// <summary>
        /// Параметр отвечает за начало i координаты при загрузке кулачка
        /// </summary>
        public uint? RasterI
        {
            set
            {
                // Sent on every set. The cache changes only when ProcRasterI parses the answer.
                var par = new Trg0314RasterI(value);
                SendCommand(par);
            }
            get
            {
                // Always queries and returns the field as ProcRasterI left it.
                var par = new Trg0314RasterI();
                SendCommand(par);

                return _RasterI;
            }
        }

        /// <summary>
        ///Параметр отвечает за начало k координаты при загрузке кулачка
        /// </summary>
        public uint? RasterK
        {
            set
            {
                // Sent on every set. The cache changes only when ProcRasterK parses the answer.
                var par = new Trg0314RasterK(value);
                SendCommand(par);
            }
            get
            {
                // Always queries and returns the field as ProcRasterK left it.
                var par = new Trg0314RasterK();
                SendCommand(par);

                return _RasterK;
            }
        }

        /// <summary>
        /// Загрузка кулачка и запись в контроллер
        /// </summary>
        public void RasterLoad(List<List<List<double>>> raster)
        {
            // Writes nothing and reports nothing when the data channel is not connected. An empty
            // outer list also sends nothing. Each innermost list must hold at least six values, or
            // indexing throws partway through the upload.
            if (_DataListener != null && _DataListener.Connected)
            {
                // One 32-byte buffer is reused for every point: an 8-byte index followed by six
                // 4-byte floats.
                var buff = new byte[32];

                for (var i = 0; i < raster.Count; i++)
                {
                    for (var k = 0; k < raster[i].Count; k++)
                    {
                        // The index packs row i into the high 32 bits and the column into the low
                        // 32 bits. Odd rows run backwards, so the path snakes. Example: row 1 with
                        // 5 points, k = 0 gives column 5 - 0 - 1 = 4, so the index is (1 << 32) +
                        // 4 = 4294967300; the even row 2 at k = 0 gives column 0.
                        byte[] bI = BitConverter.GetBytes(((long)i << 32) + (i % 2 == 1 ? raster[i].Count - k - 1 : k));
                        // Each double is narrowed to float before encoding, so precision beyond
                        // single precision is lost. BitConverter uses the host's byte order for
                        // both the index and the floats.
                        byte[] b0 = BitConverter.GetBytes((float)raster[i][k][0]);
                        byte[] b1 = BitConverter.GetBytes((float)raster[i][k][1]);
                        byte[] b2 = BitConverter.GetBytes((float)raster[i][k][2]);
                        byte[] b3 = BitConverter.GetBytes((float)raster[i][k][3]);
                        byte[] b4 = BitConverter.GetBytes((float)raster[i][k][4]);
                        byte[] b5 = BitConverter.GetBytes((float)raster[i][k][5]);

                        // Offsets 0, 8, 12, ..., 28 fill the buffer exactly, so every write
                        // overwrites the whole previous record.
                        Buffer.BlockCopy(bI, 0, buff, 0, 8);
                        Buffer.BlockCopy(b0, 0, buff, 8, 4);
                        Buffer.BlockCopy(b1, 0, buff, 12, 4);
                        Buffer.BlockCopy(b2, 0, buff, 16, 4);
                        Buffer.BlockCopy(b3, 0, buff, 20, 4);
                        Buffer.BlockCopy(b4, 0, buff, 24, 4);
                        Buffer.BlockCopy(b5, 0, buff, 28, 4);
                        // One write per point, with no acknowledgement or wait, unlike commands on
                        // the TCP channel.
                        _DataListener.Write(buff);
                    }
                }
            }
        }
        #endregion

        #region : Команды : Ctpp :
        /// <summary>
        /// Запуск CTPP
        /// </summary>
        public void CtppDebugStart()
        {
            // Same transition-only send as CtpStart; Disconnect sends CtppDebugStop when
            // CtppActive is set.
            if (!CtppActive)
            {
                var command = new Trg0314CtppDebugStart();
                SendCommand(command);
            }
            CtppActive = true;
        }

        /// <summary>
        /// Остановка CTPP
        /// </summary>
        public void CtppDebugStop()
        {
            if (CtppActive)
            {
                var command = new Trg0314CtppDebugStop();
                SendCommand(command);
            }
            CtppActive = false;
        }

        /// <summary>
        /// Инициализация CTPP
        /// </summary>
        public void CtppConfigure()
        {
            // Sent on every call and does not change CtppActive.
            var command = new Trg0314CtppConfigure();
            SendCommand(command);
        }
        #endregion

        #region : Команды : Ctpp : Parameter :
        /// <summary>
        /// Период выдачи пакетов CTPP
        /// </summary>
        public uint? CtppPrr
        {
            set
            {
                // Same equality skip as the CTP setters. Only ProcCtppPrr updates the cache.
                if (_CtppPrr == value) return;

                var par = new Trg0314CtppPrr(value);
                SendCommand(par);
            }
            get
            {
                // Cache-first: the device is queried only while the field is null.
                if (_CtppPrr != null) return _CtppPrr;

                var par = new Trg0314CtppPrr();
                SendCommand(par);

                return _CtppPrr;
            }
        }

        /// <summary>
        /// Пропуск прерываний от PT
        /// </summary>
        public uint? CtppPtOffset
        {
            set
            {
                // Same equality skip; only ProcCtppPtOffset updates the cache.
                if (_CtppPtOffset == value) return;

                var par = new Trg0314CtppPtOffset(value);
                SendCommand(par);
            }
            get
            {
                // Cache-first: the device is queried only while the field is null.
                if (_CtppPtOffset != null) return _CtppPtOffset;
                
                var par = new Trg0314CtppPtOffset();
                SendCommand(par);

                return _CtppPtOffset;
            }
        }
        #endregion

        #region : SendCommand :
        /// <summary>
        /// Посылка команды по TCP
        /// </summary>
        /// <param name="command"></param>
        private void SendCommand(Trg0314CommandBase command)
        {
            Trace.TraceInformation("Trg0314Client: cmd >>> {0}", command.GetWholeCommand_str(false));

            // When disconnected, nothing is sent and nothing is waited for. Callers continue, and
            // getters return their existing cache.
            if (_Commander != null && _Commander.Connected)
            {
                CreateOrGet(command.GetComplexCommand_str()).Reset(); // an answer that came too late to an earlier command is not this one's
                _Commander.Send(command.GetWholeCommand_bytes());
                // Blocks the caller for up to 500 ms. A timeout is only reported through
                // ErrorOccured and does not throw, so callers cannot tell from a return value
                // whether the device answered.
                WaitOne(command.GetComplexCommand_str(), 500);
            }
            else 
            {
                Trace.TraceError("Trg0314Client: previous command produced an error. _Commander is null or _Commander is disconnected.");
            }
        }
        #endregion

        #region : AutoResetEvent :
        /// <summary>
        /// Called by the answer handlers. If no command is currently waiting, the event stays
        /// signalled until the next Reset in SendCommand clears it.
        /// </summary>
        private void Set(string complexCommand)
        {
            AutoResetEvent waitEvent = CreateOrGet(complexCommand);
            waitEvent.Set();
        }

        private void WaitOne(string complexCommand, int time_ms = 500)
        {
            AutoResetEvent waitEvent = CreateOrGet(complexCommand);
            // AutoResetEvent lets one WaitOne through per Set and then resets itself. Two threads
            // sending the same command share one event, so one of them may see the other's answer.
            if (complexCommand != null && !waitEvent.WaitOne(time_ms))
                RiseErrorOccured(string.Format("Trg0314Client: no answer to {0} within {1} ms", complexCommand, time_ms));
        }

        private AutoResetEvent CreateOrGet(string complexCommand)
        {
            // The lock covers lookup and insertion together, so the sending thread and the answer
            // thread get the same event for a key. Entries are never removed, so there is at most
            // one event per distinct complex-command string.
            lock (_WaitDict)
            {
                AutoResetEvent waitEvent = null;
                _WaitDict.TryGetValue(complexCommand, out waitEvent);

                if (waitEvent == null)
                {
                    waitEvent = new AutoResetEvent(false);
                    _WaitDict.Add(complexCommand, waitEvent);
                }

                return waitEvent;
            }
        }
        #endregion

        #endregion

        #region : Свойства :

        #region : actionDict :
        /// <summary>
        /// Обработка ответа TRG0314 на команду
        /// </summary>
        private Dictionary<string, Action<Trg0314CommandMessage>> actionDict
        {
            get
            {
                if (_ActionDict == null)
                {
                    // Built on first use from the keys of default-constructed commands, so the
                    // keys must match the ComplexCommand of incoming answers. Two commands with
                    // the same key would make the initializer throw ArgumentException on that
                    // first use. Keys that are not listed here reach no handler.
                    _ActionDict = new Dictionary<string, Action<Trg0314CommandMessage>>
                    {
                        {new Trg0314CtpStart().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314CtpStop().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314CtpReset().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314CtppDebugStart().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314CtppDebugStop().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314CtppConfigure().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314RasterReset().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314PtStart().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314PtStop().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314FsdStart().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314FsdStop().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314FsdSend().GetComplexCommand_str(), ProcFsdSend},
                        {new Trg0314FsdAnswer().GetComplexCommand_str(), ProcFsdAnswer},
                        {new Trg0314CtpMode().GetComplexCommand_str(), ProcCtpMode},
                        {new Trg0314CtpPacketIdIncr().GetComplexCommand_str(), ProcCtpPacketIdIncr},
                        {new Trg0314CtpPacketIdStart().GetComplexCommand_str(), ProcCtpPacketIdStart},
                        {new Trg0314CtpPrr().GetComplexCommand_str(), ProcCtpPrr},
                        {new Trg0314CtpDelay().GetComplexCommand_str(), ProcCtpDelay},
                        {new Trg0314CtpWaitForLandalia().GetComplexCommand_str(), ProcCtpWaitForLandalia},
                        {new Trg0314CtpShift().GetComplexCommand_str(), ProcCtpShift},
                        {new Trg0314CtpSkipPoints().GetComplexCommand_str(), ProcCtpSkipPoints},
                        {new Trg0314CtppPrr().GetComplexCommand_str(), ProcCtppPrr},
                        {new Trg0314CtppPtOffset().GetComplexCommand_str(), ProcCtppPtOffset},
                        {new Trg0314RasterI().GetComplexCommand_str(), ProcRasterI},
                        {new Trg0314RasterK().GetComplexCommand_str(), ProcRasterK},
                        {new Trg0314FsdMode().GetComplexCommand_str(), ProcFsdMode},
                        {new Trg0314CommIp1().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommIp2().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommIp3().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommIp4().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommGw1().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommGw2().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommGw3().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommGw4().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommSn1().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommSn2().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommSn3().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommSn4().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommFsdIp1().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommFsdIp2().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommFsdIp3().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommFsdIp4().GetComplexCommand_str(), ProcIpAddrByte},
                        {new Trg0314CommLandaliaPort().GetComplexCommand_str(), ProcCommLandaliaPort},
                        {new Trg0314CommDataPort().GetComplexCommand_str(), ProcCommDataPort},
                        {new Trg0314CommLanPort().GetComplexCommand_str(), ProcCommCmdPort},
                        {new Trg0314CommLocalFsdPort().GetComplexCommand_str(), ProcCommFsdLocalPort},
                        {new Trg0314CommRemoteFsdPort().GetComplexCommand_str(), ProcCommFsdRemotePort},
                        {new Trg0314QeiStart().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314QeiStop().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314QeiReset().GetComplexCommand_str(), ProcCommand},
                        {new Trg0314QeiSkipPoints().GetComplexCommand_str(), ProcQeiSkipPoints},
                        {new Trg0314GpioSet(0).GetComplexCommand_str(), ProcCommand},
                        {new Trg0314GpioClear(0).GetComplexCommand_str(), ProcCommand}
                    };
                }

                // Stop and reset commands, GPIO and plain Ctpp commands map to ProcCommand, which
                // only checks the status. Parameter commands map to a handler that stores the
                // answer's value first.
                return _ActionDict;
            }
        }
        #endregion

        /// <summary>
        /// Поля, хранящие состояние действия выполнения команды
        /// </summary>
        private Dictionary<string, Action<Trg0314CommandMessage>> _ActionDict = null;
        
        /// <summary>
        /// Кол-во проходов петли для заполнения b-буфера. Может быть 0.
        /// </summary>
        private uint? _QeiSkipPoints = null;

        #endregion

        #region : ProcMessage :

        /// <summary>
        /// Used for commands whose answer carries no value to store; it only checks the status and
        /// releases the waiter.
        /// </summary>
        private void ProcCommand(Trg0314CommandMessage message)
        {
            _ProcGeneral(message);
        }

        private void ProcFsdSend(Trg0314CommandMessage message)
        {
            Trace.TraceInformation("Trg0314Client: cmd <<< {0}", message.Message_no_EOM);
            // A non-OK status throws before Set. The waiting SendCommand then times out, and the
            // catch in _Commander_OnPacketReceived reports the exception.
            if (!message.IsStatusOk) throw new Exception();

            Set(message.ComplexCommand);
        }

        private void ProcFsdAnswer(Trg0314CommandMessage message)
        {
            Trace.TraceInformation("Trg0314Client: cmd <<< {0}", message.Message_no_EOM);
            // Accepts the message only when IsFsdAnswer is true. The message's own key is
            // signalled afterwards, not the FsdSend key.
            if (!message.IsFsdAnswer) throw new Exception("");

            // The hex parameter may contain spaces; they are removed before conversion, and the
            // bytes are handed to FsdState to update its state.
            FsdState.ParseIngoingCommand(StringByteConverter.HexStringToByteArray(message.Parameter.Replace(" ", String.Empty)));
            Set(message.ComplexCommand);
        }

        private void ProcFsdMode(Trg0314CommandMessage message)
        {
            // The field is written before the status check in _ProcGeneral, so a parameter that
            // converts is stored even when the status is not OK. A non-numeric parameter throws
            // here and skips Set.
            _FsdMode = Convert.ToUInt32(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCtpMode(Trg0314CommandMessage message)
        {
            _CtpMode = Convert.ToUInt32(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCtpPacketIdIncr(Trg0314CommandMessage message)
        {
            _CtpPacketIdIncr = Convert.ToUInt32(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCtpPacketIdStart(Trg0314CommandMessage message)
        {
            _CtpPacketIdStart = Convert.ToUInt64(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCtpPrr(Trg0314CommandMessage message)
        {
            _CtpPrr = Convert.ToUInt32(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCtpDelay(Trg0314CommandMessage message)
        {
            _CtpDelay = Convert.ToInt64(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcIpAddrByte(Trg0314CommandMessage message)
        {
            // Convert.ToByte accepts only 0 to 255 and throws otherwise. The same handler serves
            // all sixteen address queries, because the getters read _IpAddrByte right after each
            // single query.
            _IpAddrByte = Convert.ToByte(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCtpWaitForLandalia(Trg0314CommandMessage message)
        {
            _CtpWaitForLandalia = Convert.ToUInt32(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCtpShift(Trg0314CommandMessage message)
        {
            _CtpShift = Convert.ToInt64(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCommDataPort(Trg0314CommandMessage message)
        {
            // Convert.ToUInt16 limits the port to 0 to 65535; a larger value throws an
            // OverflowException and leaves the previous port in place.
            _CommDataPort = Convert.ToUInt16(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCommLandaliaPort(Trg0314CommandMessage message)
        {
            _CommLandaliaPort = Convert.ToUInt16(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCommCmdPort(Trg0314CommandMessage message)
        {
            _CommCmdPort = Convert.ToUInt16(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCommFsdLocalPort(Trg0314CommandMessage message)
        {
            _CommFsdLocalPort = Convert.ToUInt16(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCommFsdRemotePort(Trg0314CommandMessage message)
        {
            _CommFsdRemotePort = Convert.ToUInt16(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCtpSkipPoints(Trg0314CommandMessage message)
        {
            _CtpSkipPoints = Convert.ToUInt32(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCtppPrr(Trg0314CommandMessage message)
        {
            _CtppPrr = Convert.ToUInt32(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcCtppPtOffset(Trg0314CommandMessage message)
        {
            _CtppPtOffset = Convert.ToUInt32(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcQeiSkipPoints(Trg0314CommandMessage message)
        {
            _QeiSkipPoints = Convert.ToUInt32(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcRasterI(Trg0314CommandMessage message)
        {
            _RasterI = Convert.ToUInt32(message.Parameter);

            _ProcGeneral(message);
        }

        private void ProcRasterK(Trg0314CommandMessage message)
        {
            _RasterK = Convert.ToUInt32(message.Parameter);

            _ProcGeneral(message);
        }

        /// <summary>
        /// The common tail of every handler: trace the answer, throw on a bad status, otherwise
        /// release the SendCommand waiting on this key.
        /// </summary>
        private void _ProcGeneral(Trg0314CommandMessage message)
        {
            Trace.TraceInformation("Trg0314Client: cmd <<< {0}", message.Message_no_EOM);
            if (!message.IsStatusOk) throw new Exception();

            Set(message.ComplexCommand);
        }
        #endregion

        #region : Dispose :
        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            // Disposing is the same as Disconnect: stop commands go to active modules and both
            // channels are closed. The transports and wait events themselves are not disposed
            // here.
            Disconnect();
        }
        #endregion
    }
}
