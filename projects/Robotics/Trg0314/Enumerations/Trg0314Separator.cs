/*
 * Defines the two characters that split a module from a command: '.' and ':'. Unlike the other
 * name sets, the constructor is public, so callers may register further characters, and reusing
 * one throws.
 */
namespace Trg0314.Enumerations {
	using System;
	using System.Collections.Generic;

	public sealed class Trg0314Separator {
		private static readonly Dictionary<char, Trg0314Separator> _NameDict = new Dictionary<char, Trg0314Separator>();

		public char Name { get; private set; }
		public string Description { get; set; }

		public static readonly Trg0314Separator DOT = new Trg0314Separator('.', "separator for parameters");
		public static readonly Trg0314Separator COLON = new Trg0314Separator(':', "separator for commands");

		public Trg0314Separator(char name, string description = "") {
			this.Name = name;
			this.Description = description;

			if (_NameDict.ContainsKey(this.Name)) {
				throw new Exception(string.Format("Trg0314Module: name {0} already exists", this.Name));
			}

			_NameDict.Add(this.Name, this);
		}

		/// <summary>
		/// Keyed by char; any character that is not registered throws, which is how a malformed
		/// command token is rejected during parsing.
		/// </summary>
		public static Trg0314Separator GetFrom(char name) {
			Trg0314Separator found = null;
			if (_NameDict.TryGetValue(name, out found)) {
				return found;
			}
			else {
				throw new Exception(string.Format("Trg0314Separator: unknown name {0}", name));
			}
		}

		public override string ToString() {
			return string.Format("{{name={0} description={1}}}", this.Name, this.Description);
		}
	}
}
