/*
 * Models text replies, parsed at construction into status, module, separator, command and
 * parameter, and fixed 40-byte binary data packets, decoded from and encoded to bytes in
 * BitConverter's machine byte order. Names resolve through the Trg0314.Enumerations registries, so
 * an unknown name or a malformed line makes the constructor throw.
 */
namespace Trg0314 {
	using Trg0314.Enumerations;

	public class Trg0314CommandMessage {
		public const string OK = "OK";
		public const string ERROR = "ERROR";
		public const string FSDANSWER = "FSD.ANSWER";

		private static string SPACE = " ";
		private static string EOM = "\r\n";

		public string Message {
			get;
			private set;
		}
		public string Message_no_EOM { get { return Message.Replace(EOM, string.Empty); } }

		public string ComplexCommand {
			get {
				return string.Format("{0}{1}{2}", Module.Name, Separator.Name, Command.Name);
			}
		}

		public bool IsStatusOk {
			get;
			private set;
		}

		public bool IsFsdAnswer {
			get;
			set;
		}

		public string Status_str {
			get;
			set;
		}

		public Trg0314Module Module {
			get;
			private set;
		}

		public Trg0314Separator Separator {
			get;
			private set;
		}

		public Trg0314Command Command {
			get;
			private set;
		}

		public string Parameter {
			get;
			private set;
		}

		public Trg0314CommandMessage(string message) {
			Message = message;
			ParseWholeMessage(Message);
		}

		/// <summary>
		/// ParseStatus must run first because it sets IsFsdAnswer. An FSD answer gets "OK "
		/// prepended, so the second token becomes "FSD.ANSWER" itself: "FSD.ANSWER CTP.START 5\r\n"
		/// parses as module FSD, command ANSWER and parameter "CTP.START 5", while Status_str stays
		/// "FSD.ANSWER". After ERROR, Parameter stays null.
		/// </summary>
		private void ParseWholeMessage(string message) {
			ParseStatus(message);

			if (IsFsdAnswer) {
				message = string.Format("{0} {1}", OK,message);
			}

			ParseComplexCommand(message);

			if (IsStatusOk || IsFsdAnswer) {
				ParseParameter(message);
			}
		}

		/// <summary>
		/// Status is the text before the first space; a message without a space throws here because
		/// IndexOf returns -1. Unknown statuses are traced and leave both flags false.
		/// </summary>
		private bool ParseStatus(string message) {
			bool ok = true;

			int spaceIndex = message.IndexOf(SPACE);
			string status = message.Substring(0, spaceIndex);

			Status_str = status;

			switch (Status_str) {
				case OK:
					IsStatusOk = true;
					IsFsdAnswer = false;
					break;
				case ERROR:
					IsStatusOk = false;
					IsFsdAnswer = false;
					break;
				case FSDANSWER:
					IsStatusOk = false;
					IsFsdAnswer = true;
					break;
				default:
					System.Diagnostics.Trace.TraceError("Trg0314Message: handling of status {0} is not implemented", Status_str);
					IsStatusOk = false;
					IsFsdAnswer = false;
					ok = false;
					break;
			}

			return ok;
		}

		/// <summary>
		/// Takes the second token, which ends at the next space or else at CRLF. Since spaceIndex
		/// equals status.Length, for "OK CTP.START\r\n" the length is 12 - 2 - 1 = 9, giving
		/// "CTP.START". With neither delimiter the length goes negative and Substring throws.
		/// </summary>
		private void ParseComplexCommand(string message) {
			int spaceIndex = message.IndexOf(SPACE);
			int idxSpaceOrEOM = message.IndexOf(SPACE, spaceIndex + 1);

			if (idxSpaceOrEOM < 0) { // end of message reached
				idxSpaceOrEOM = message.IndexOf(EOM, spaceIndex + 1);
			}

			string status = message.Substring(0, spaceIndex);
			string complexCommand = message.Substring(spaceIndex + 1, idxSpaceOrEOM - status.Length - 1);

			string[] moduleCommand = complexCommand.Split(Trg0314Separator.DOT.Name, Trg0314Separator.COLON.Name);

			string moduleName = moduleCommand[0];
			// The separator is the character right after the module name, so "CTP:SET" yields ':';
			// any text after a second separator is ignored.
			char separatorName = complexCommand.Substring(moduleName.Length, 1)[0];
			string commandName = moduleCommand[1];

			Module = Trg0314Module.GetFrom(moduleName);
			Separator = Trg0314Separator.GetFrom(separatorName);
			Command = Trg0314Command.GetFrom(commandName);
		}

		/// <summary>
		/// The parameter is everything after the second space with CRLF removed, e.g. "5 6" from
		/// "OK CTP.SET 5 6\r\n"; with no second space it is null.
		/// </summary>
		private void ParseParameter(string message) {
			int spaceIndex = message.IndexOf(SPACE);
			int idxSpaceOrEOM = message.IndexOf(SPACE, spaceIndex + 1);

			Parameter = (idxSpaceOrEOM < 0) ? null : message.Substring(idxSpaceOrEOM + 1).Replace(EOM, string.Empty); // no parameter after the command
		}

	}



	/// <summary>
	/// One 40-byte binary record: a uint id at offset 0, a 16-bit path at 4, a 16-bit delta step at
	/// 6, a 64-bit packet id at 8, then six floats x, y, z, a, b, c at 16 through 36.
	/// </summary>
	public class Trg0314DataMessage {
		/// <summary>
		/// Microseconds per delta step; e.g. 1000 steps give a Delta_mus of 576.
		/// </summary>
		public const float Delta_step_size_mus = 0.576f;

		public uint Ctp_info_id {
			get;
			private set;
		}

		public ulong Ctp_packet_id {
			get;
			private set;
		}

		public int Path {
			get;
			private set;
		}

		private uint Delta_step {
			get;
			set;
		}

		public float Delta_mus {
			get {
				return Delta_step_size_mus * Delta_step;
			}
		}

		public float Ctp_x {
			get;
			private set;
		}

		public float Ctp_y {
			get;
			private set;
		}

		public float Ctp_z {
			get;
			private set;
		}

		public float Ctp_a {
			get;
			private set;
		}

		public float Ctp_b {
			get;
			private set;
		}

		public float Ctp_c {
			get;
			private set;
		}

		public Trg0314DataMessage(
			uint info_id,
			int path,
			uint del_step,
			ulong packet_id,
			float x,
			float y,
			float z,
			float a,
			float b,
			float c) {
			Ctp_info_id = info_id;
			Path = path;
			Delta_step = del_step;
			Ctp_packet_id = packet_id;
			Ctp_x = x;
			Ctp_y = y;
			Ctp_z = z;
			Ctp_a = a;
			Ctp_b = b;
			Ctp_c = c;
		}

		/// <summary>
		/// Needs at least 40 bytes starting at index 0; a shorter array throws from BitConverter,
		/// and extra bytes are ignored.
		/// </summary>
		public Trg0314DataMessage(byte[] data) {
			Ctp_info_id = System.BitConverter.ToUInt32(data, 0);
			Path = System.BitConverter.ToInt16(data, 4);
			Delta_step = System.BitConverter.ToUInt16(data, 6);
			Ctp_packet_id = System.BitConverter.ToUInt64(data, 8);
			Ctp_x = System.BitConverter.ToSingle(data, 16);
			Ctp_y = System.BitConverter.ToSingle(data, 20);
			Ctp_z = System.BitConverter.ToSingle(data, 24);
			Ctp_a = System.BitConverter.ToSingle(data, 28);
			Ctp_b = System.BitConverter.ToSingle(data, 32);
			Ctp_c = System.BitConverter.ToSingle(data, 36);
		}

		public byte[] StringToBytes(string str) {
			return Converters.ByteToStringConverters.GetBytes(str);
		}

		/// <summary>
		/// Decodes the binary packet as ASCII, so any byte above 127 becomes '?'.
		/// </summary>
		public string GetPacketAsString() {
			return Converters.ByteToStringConverters.GetString(GetPacketAsBytes());
		}

		/// <summary>
		/// Writes the fields in the same order and widths that the byte constructor reads, so new
		/// Trg0314DataMessage(m.GetPacketAsBytes()) reproduces m when path and delta fit in 16
		/// bits.
		/// </summary>
		public byte[] GetPacketAsBytes() {
			const int sizeOfHeader = 40;
			byte[] data = new byte[sizeOfHeader];

			byte[] info_id = System.BitConverter.GetBytes(Ctp_info_id);
			byte[] path = System.BitConverter.GetBytes((short)Path);
			byte[] delta = System.BitConverter.GetBytes((ushort)Delta_step);
			byte[] packet_id = System.BitConverter.GetBytes(Ctp_packet_id);

			byte[] x = System.BitConverter.GetBytes(Ctp_x);
			byte[] y = System.BitConverter.GetBytes(Ctp_y);
			byte[] z = System.BitConverter.GetBytes(Ctp_z);

			byte[] a = System.BitConverter.GetBytes(Ctp_a);
			byte[] b = System.BitConverter.GetBytes(Ctp_b);
			byte[] c = System.BitConverter.GetBytes(Ctp_c);

			int index = 0;

			info_id.CopyTo(data, index);
			index += info_id.Length;

			path.CopyTo(data, index);
			index += path.Length;

			delta.CopyTo(data, index);
			index += delta.Length;

			packet_id.CopyTo(data, index);
			index += packet_id.Length;

			x.CopyTo(data, index);
			index += x.Length;

			y.CopyTo(data, index);
			index += y.Length;

			z.CopyTo(data, index);
			index += z.Length;

			a.CopyTo(data, index);
			index += a.Length;

			b.CopyTo(data, index);
			index += b.Length;

			c.CopyTo(data, index);

			return data;
		}

		public override string ToString() {
			return string.Format("info_id={0}, path={1}, delta_mus={2}, packet_id={3}, x={4}, y={5}, z={6}, a={7}, b={8}, c={9}",
				Ctp_info_id,
				Path,
				Delta_mus,
				Ctp_packet_id,
				Ctp_x,
				Ctp_y,
				Ctp_z,
				Ctp_a,
				Ctp_b,
				Ctp_c);
		}

		/// <summary>
		/// Space-separated values in a different order from ToString, with packet id before path
		/// and the delta already converted to microseconds.
		/// </summary>
		public string ToFullData() {
			return string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
				Ctp_info_id,
				Ctp_packet_id,
				Path,
				Delta_mus,
				Ctp_x,
				Ctp_y,
				Ctp_z,
				Ctp_a,
				Ctp_b,
				Ctp_c);

		}
	}
}
