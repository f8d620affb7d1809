/*
 * Defines a closed set of command names, each a singleton that registers itself by name when the
 * class initializes, so that text read back can be mapped to the same instance with GetFrom.
 * Instances compare by reference, and Description is their only publicly settable part.
 */
namespace Trg0314.Enumerations {
	using System;
	using System.Collections.Generic;

	public sealed class Trg0314Command {
		/// <summary>
		/// Must stay above the static instances: static initializers run in textual order, and each
		/// constructor below adds to this dictionary, which would still be null if it were declared
		/// later.
		/// </summary>
		private static readonly Dictionary<string, Trg0314Command> _NameDict = new Dictionary<string, Trg0314Command>();

		public string Name { get; private set; }
		public string Description { get; set; }

		/// <summary>
		/// The string passed in is the token that GetFrom matches, not the field name; for example
		/// PTOFFSET is looked up as "PT_OFFSET" and Debug_START as "DEBUG_START".
		/// </summary>
		public static readonly Trg0314Command Debug_START = new Trg0314Command("DEBUG_START");
		public static readonly Trg0314Command Debug_STOP = new Trg0314Command("DEBUG_STOP");
		public static readonly Trg0314Command CONFIGURE = new Trg0314Command("CONFIGURE");
		public static readonly Trg0314Command START = new Trg0314Command("START");
		public static readonly Trg0314Command STOP = new Trg0314Command("STOP");
		public static readonly Trg0314Command RESET = new Trg0314Command("RESET");
		public static readonly Trg0314Command SEND = new Trg0314Command("SEND");
		public static readonly Trg0314Command SET = new Trg0314Command("SET");
		public static readonly Trg0314Command CLEAR = new Trg0314Command("CLEAR");
		public static readonly Trg0314Command GET = new Trg0314Command("GET");
		public static readonly Trg0314Command IP1 = new Trg0314Command("IP1");
		public static readonly Trg0314Command IP2 = new Trg0314Command("IP2");
		public static readonly Trg0314Command IP3 = new Trg0314Command("IP3");
		public static readonly Trg0314Command IP4 = new Trg0314Command("IP4");
		public static readonly Trg0314Command GW1 = new Trg0314Command("GW1");
		public static readonly Trg0314Command GW2 = new Trg0314Command("GW2");
		public static readonly Trg0314Command GW3 = new Trg0314Command("GW3");
		public static readonly Trg0314Command GW4 = new Trg0314Command("GW4");
		public static readonly Trg0314Command SN1 = new Trg0314Command("SN1");
		public static readonly Trg0314Command SN2 = new Trg0314Command("SN2");
		public static readonly Trg0314Command SN3 = new Trg0314Command("SN3");
		public static readonly Trg0314Command SN4 = new Trg0314Command("SN4");
		public static readonly Trg0314Command LANPORT = new Trg0314Command("LANPORT");
		public static readonly Trg0314Command DATAPORT = new Trg0314Command("DATAPORT");
		public static readonly Trg0314Command KUKAPORT = new Trg0314Command("KUKAPORT");
		public static readonly Trg0314Command REMOTE_FSDPORT = new Trg0314Command("REMOTE_FSDPORT");
		public static readonly Trg0314Command LOCAL_FSDPORT = new Trg0314Command("LOCAL_FSDPORT");
		public static readonly Trg0314Command FSD_IP1 = new Trg0314Command("FSD_IP1");
		public static readonly Trg0314Command FSD_IP2 = new Trg0314Command("FSD_IP2");
		public static readonly Trg0314Command FSD_IP3 = new Trg0314Command("FSD_IP3");
		public static readonly Trg0314Command FSD_IP4 = new Trg0314Command("FSD_IP4");
		public static readonly Trg0314Command PRR = new Trg0314Command("PRR");
		public static readonly Trg0314Command PTOFFSET = new Trg0314Command("PT_OFFSET");
		public static readonly Trg0314Command MODE = new Trg0314Command("MODE");
		public static readonly Trg0314Command PACKET_ID_INCR = new Trg0314Command("PACKET_ID_INCR");
		public static readonly Trg0314Command PACKET_ID_START = new Trg0314Command("PACKET_ID_START");
		public static readonly Trg0314Command WAIT_FOR_LANDALIA = new Trg0314Command("WAIT_FOR_LANDALIA");
		public static readonly Trg0314Command SHIFT = new Trg0314Command("SHIFT");
		public static readonly Trg0314Command DELAY = new Trg0314Command("DELAY");
		public static readonly Trg0314Command SKIP_POINTS = new Trg0314Command("SKIP_POINTS");
		public static readonly Trg0314Command I = new Trg0314Command("I");
		public static readonly Trg0314Command K = new Trg0314Command("K");
		public static readonly Trg0314Command ANSWER = new Trg0314Command("ANSWER");

		/// <summary>
		/// Private, so the static fields are the only instances. Registering a name twice throws
		/// during static initialization, which makes the whole type unusable, so every new field
		/// needs a unique token.
		/// </summary>
		private Trg0314Command(string name, string description = "") {
			this.Name = name;
			this.Description = description;

			if (_NameDict.ContainsKey(this.Name)) {
				throw new Exception(string.Format("Trg0314Module: name {0} already exists", this.Name));
			}
			_NameDict.Add(this.Name, this);
		}

		/// <summary>
		/// Looks the name up with the dictionary's default case-sensitive comparison, so "start"
		/// does not find START. An unknown name throws rather than returning null, and a null name
		/// throws from TryGetValue.
		/// </summary>
		public static Trg0314Command GetFrom(string name) {
			Trg0314Command found = null;
			if (_NameDict.TryGetValue(name, out found)) {
				return found;
			}
			else {
				throw new Exception(string.Format("Trg0314Command: unknown name {0}", name));
			}
		}

		/// <summary>
		/// Doubled braces are escapes, so START prints as {name=START description=}.
		/// </summary>
		public override string ToString() {
			return string.Format("{{name={0} description={1}}}", this.Name, this.Description);
		}
	}
}
