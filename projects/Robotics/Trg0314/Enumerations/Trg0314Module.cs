/*
 * Defines the fixed set of module names that prefix a command, such as CTP in "CTP.START", using
 * the same self-registering singleton pattern as Trg0314Command; GetFrom turns a parsed name back
 * into its instance.
 */
namespace Trg0314.Enumerations {
	using System;
	using System.Collections.Generic;

	public sealed class Trg0314Module {
		/// <summary>
		/// Declared before the instances so it exists when their constructors register into it.
		/// </summary>
		private static readonly Dictionary<string, Trg0314Module> _NameDict = new Dictionary<string, Trg0314Module>();

		public string Name { get; private set; }
		public string Description { get; set; }

		public static readonly Trg0314Module CTP = new Trg0314Module("CTP", "CTP module");
		public static readonly Trg0314Module COMM = new Trg0314Module("COMM", "COMM module");
		public static readonly Trg0314Module CTPP = new Trg0314Module("CTPP", "CTPP module");
		public static readonly Trg0314Module FSD = new Trg0314Module("FSD", "FSD module");
		public static readonly Trg0314Module PT = new Trg0314Module("PT", "PT module");
		public static readonly Trg0314Module FLASH = new Trg0314Module("FLASH", "FLASH module");
		public static readonly Trg0314Module RASTER = new Trg0314Module("RASTER", "RASTER module");
		public static readonly Trg0314Module GPIO = new Trg0314Module("GPIO", "GPIO module");
		public static readonly Trg0314Module QEI = new Trg0314Module("QEI", "QEI module");

		/// <summary>
		/// Duplicate names throw while the type initializes.
		/// </summary>
		private Trg0314Module(string name, string description = "") {
			this.Name = name;
			this.Description = description;

			if (_NameDict.ContainsKey(this.Name)) {
				throw new Exception(string.Format("Trg0314Module: name {0} already exists", this.Name));
			}
			_NameDict.Add(this.Name, this);
		}

		/// <summary>
		/// Exact, case-sensitive match; unknown names throw, so a reply naming a module not listed
		/// here makes message parsing fail.
		/// </summary>
		public static Trg0314Module GetFrom(string name) {
			Trg0314Module found = null;
			if (_NameDict.TryGetValue(name, out found)) {
				return found;
			}
			else {
				throw new Exception(string.Format("Trg0314Module: unknown name {0}", name));
			}
		}

		public override string ToString() {
			return string.Format("{{Name={0} description={1}}}", Name, Description);
		}
	}
}
