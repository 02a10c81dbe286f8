/*
 * A mutable holder gathers one selector entry's fields with their defaults during parsing. An
 * immutable struct is then built from it, with the user-agent pattern compiled once.
 */
using System.Text.RegularExpressions;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace ModulaFLibrary {
	class TransfomationParseInterim {
		public string RExp = string.Empty;
		public string Filename = string.Empty;
		public string ContentType = "text/html; charset=utf-8";
		public int DivideLength = 2000;
		public int DivideInvoke = 3000;
		public bool isModuleExternal = false;
		public bool ignoreShouldModule = false;
		public bool ignoreMayModule = false;
	}
	public struct TransformationInfo {
		public readonly Regex CompiledRExp;
		public readonly string RExp;
		public readonly string FileName;
		public string ContentType;
		public readonly int DivideLength;
		public readonly int DivideInvoke;
		public readonly bool isModuleExternal;
		public readonly bool ignoreShouldModule;
		public readonly bool ignoreMayModule;

		internal TransformationInfo(TransfomationParseInterim interim){
			this.RExp = interim.RExp;
			// An empty pattern becomes ".*", so the entry matches every user agent and shadows all
			// entries after it.
			if (interim.RExp == string.Empty) {
				CompiledRExp = new Regex(".*");
			}
			else {
				// An invalid pattern throws ArgumentException here, while the selector files are
				// being loaded.
				CompiledRExp = new Regex(interim.RExp);
			}
			this.FileName = interim.Filename;
			this.DivideLength = interim.DivideLength;
			this.DivideInvoke = interim.DivideInvoke;
			this.isModuleExternal = interim.isModuleExternal;
			this.ignoreShouldModule = interim.ignoreShouldModule;
			this.ignoreMayModule = interim.ignoreMayModule;

			this.ContentType = interim.ContentType;
		}
	}
}
