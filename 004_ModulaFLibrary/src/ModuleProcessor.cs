/*
 * Produces the combined interim XML for a module file by walking its cached parsed document and
 * writing a copy through an XmlWriter. Each modref element is replaced by whatever a public static
 * method in an external assembly writes. The walk can also drop modules whose id differs from a
 * requested external ID, and swap should or may modules for an alternate notice when the
 * transformation ignores them. In external mode it marks the kept module primary, must and main,
 * and appends a returnURI element for the caller.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Reflection;

using System.Web;

namespace ModulaFLibrary {
	public class ModuleProcessor {
		/// <summary>
		/// Parsed documents are shared across requests, keyed by file path, and kept until Reset,
		/// so they are only read, never modified.
		/// </summary>
		private static Hashtable moduleCache = new Hashtable();

		public static void Reset() {
			moduleCache.Clear();
		}

		/// <summary>
		/// Loads the assembly from its resolved path and invokes the named public static method
		/// with the writer, the request parameters and the enclosing module's id. That method
		/// writes its output straight into the same writer.
		/// </summary>
		private static void callAssemblyModule(XmlWriter xmlWriter, string targetAssembly, string targetClass, string targetMethod, object parameterList, string id) {
			Assembly assembly = Assembly.LoadFrom(targetAssembly);
			Type type = assembly.GetType(targetClass);
			if (type == null) {
				throw new ApplicationException(targetAssembly + "に" + targetClass + "は見付かりません。");
			}
			type.InvokeMember(targetMethod, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, new object[] { xmlWriter, parameterList, id });
		}

		/// <summary>
		/// If the module has no alter attribute, nothing is written, so the module vanishes.
		/// Otherwise it emits a module with the original attributes except option and alter, plus
		/// option="must", and a body holding one XHTML p with the alter text.
		/// </summary>
		private static void writeAlter(XmlNode node, XmlWriter xmlWriter) {
			if (node.Attributes["alter"] != null) {
				xmlWriter.WriteStartElement(node.Prefix, node.LocalName, node.NamespaceURI);
				foreach(XmlAttribute attr in node.Attributes) {
					if (attr.LocalName == "option" && attr.NamespaceURI == string.Empty) {
						continue;
					}
					if (attr.LocalName == "alter" && attr.NamespaceURI == string.Empty) {
						continue;
					}
					xmlWriter.WriteAttributeString(attr.Prefix, attr.LocalName, attr.NamespaceURI, attr.Value);
				}
				xmlWriter.WriteAttributeString("option", "must");
				xmlWriter.WriteStartElement("body", "http://www.sellavio.co.jp/xmlns/modulaf/interim");
				xmlWriter.WriteElementString("p", "http://www.w3.org/1999/xhtml", node.Attributes["alter"].Value);
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();
			}
		}

		private static void walk(XmlNode node, XmlWriter xmlWriter, object parameterList, TransformationInfo transformationInfo, string externalID, string returnURI) {
			if (node.NodeType == XmlNodeType.Element && node.NamespaceURI == "http://www.sellavio.co.jp/xmlns/modulaf/interim" && node.LocalName == "module") {
				// In external mode, any module without an id equal to the external ID is skipped
				// together with its whole subtree.
				if (externalID != null) {
					if (node.Attributes["id"] == null || node.Attributes["id"].Value != externalID) {
						return;
					}
				}
				if (transformationInfo.ignoreShouldModule &&
					node.Attributes["option"] != null && node.Attributes["option"].Value == "should") {
					writeAlter(node, xmlWriter);
					return;
				}
				if (transformationInfo.ignoreMayModule &&
					node.Attributes["option"] != null && node.Attributes["option"].Value == "may") {
					writeAlter(node, xmlWriter);
					return;
				}
			}

			if (node.NodeType == XmlNodeType.Element && node.NamespaceURI == "http://www.sellavio.co.jp/xmlns/modulaf/interim" && node.LocalName == "modref") {
				// The id comes from the modref's parent, usually the enclosing module, and is
				// empty if that has no id. Only type="assembly" produces output, and the modref
				// element and its children are never copied. The modref must carry a type
				// attribute.
				XmlAttribute attr = node.ParentNode.Attributes["id"];
				string id = (attr == null) ? string.Empty : attr.Value;
				if (node.Attributes["type"].Value == "assembly") {
					callAssemblyModule(xmlWriter, ModuleFinder.FindModule(node.Attributes["targetAssembly"].Value),
						node.Attributes["targetClass"].Value,
						node.Attributes["targetMethod"].Value,
						parameterList,
						id
					);
				}
				return;
			}

			// Node types not listed here, including the Document node itself, write nothing, but
			// their children are still walked below.
			switch(node.NodeType) {
				case XmlNodeType.CDATA:
					xmlWriter.WriteCData(node.Value);
					break;
				case XmlNodeType.Comment:
					xmlWriter.WriteComment(node.Value);
					break;
				case XmlNodeType.Element:
					// Pre-process the open tag
					xmlWriter.WriteStartElement(node.Prefix, node.LocalName, node.NamespaceURI);

					// Need to make sure to output attributes using WriteAttributeString so the
					// state is set properly on XmlWriter and it knows that we are writing
					// attributes.
					foreach(XmlAttribute attr in node.Attributes) {
						// Namespace declarations are written through the xmlns prefix so that the
						// writer records them as declarations.
						if (attr.Name == "xmlns") {
							xmlWriter.WriteAttributeString("xmlns", null, attr.Value);
						}
						else if (attr.Prefix == "xmlns") {
							xmlWriter.WriteAttributeString("xmlns", attr.LocalName, null, attr.Value);
						}
						else if (externalID != null && node.NamespaceURI == "http://www.sellavio.co.jp/xmlns/modulaf/interim" && node.LocalName == "module" && attr.NamespaceURI == string.Empty && attr.Name == "option") {
							xmlWriter.WriteAttributeString(attr.Prefix, attr.LocalName, attr.NamespaceURI, "must");
						}
						else if (externalID != null && node.NamespaceURI == "http://www.sellavio.co.jp/xmlns/modulaf/interim" && node.LocalName == "module" && attr.NamespaceURI == string.Empty && attr.Name == "layout") {
							xmlWriter.WriteAttributeString(attr.Prefix, attr.LocalName, attr.NamespaceURI, "main");
						}
						else {
							xmlWriter.WriteAttributeString(attr.Prefix, attr.LocalName, attr.NamespaceURI, attr.Value);
						}
					}
					// primary="true" lets Divider find this module as the primary one.
					if (externalID != null && node.NamespaceURI == "http://www.sellavio.co.jp/xmlns/modulaf/interim" && node.LocalName == "module") {
						xmlWriter.WriteAttributeString("primary", "true");
					}
					break;
				case XmlNodeType.ProcessingInstruction:
					xmlWriter.WriteProcessingInstruction(node.Name, node.Value);
					break;
				case XmlNodeType.SignificantWhitespace:
					xmlWriter.WriteWhitespace(node.Value);
					break;
				case XmlNodeType.Text:
					xmlWriter.WriteString(node.Value);
					break;
				case XmlNodeType.Whitespace:
					xmlWriter.WriteWhitespace(node.Value);
					break;
			}

			// Process children of this node
			foreach(XmlNode child in node.ChildNodes) {
				walk(child, xmlWriter, parameterList, transformationInfo, externalID, returnURI);
			}

			// Process closing tag if this was an element with children
			switch(node.NodeType) {
				case XmlNodeType.Element:
					// returnURI is written as the last child of the root, just before the root
					// closes.
					if (externalID != null && node.NamespaceURI == "http://www.sellavio.co.jp/xmlns/modulaf/interim" && node.LocalName == "modulafContent") {
						xmlWriter.WriteElementString("returnURI", "http://www.sellavio.co.jp/xmlns/modulaf/interim", returnURI);
					}

					xmlWriter.WriteEndElement();
					break;
			}
		}

		/// <summary>
		/// Without a lock, two concurrent misses may each load the file, and the later store
		/// replaces the earlier one. The documents are equivalent, and callers share the returned
		/// instance.
		/// </summary>
		public static XmlDocument GetModuleDocument(string filepath) {
			XmlDocument doc = (XmlDocument)moduleCache[filepath];
			if (doc == null) {
				doc = new XmlDocument();
				doc.Load(filepath);

				lock (moduleCache.SyncRoot) {
					moduleCache[filepath] = doc;
				}
			}
			return doc;
		}

		/// <summary>
		/// Writes to the first numbered file name not yet present: if .000 and .001 exist, the text
		/// goes to .002.
		/// </summary>
		private static void logText(string logDirectory, string text) {
			for(int i = 0;; i++) {
				string filename = Path.Combine(logDirectory, "ModulaF_Interim_Log." + i.ToString("000"));
				if (File.Exists(filename) == false) {
					using (StreamWriter writer = new StreamWriter(filename)) {
						writer.Write(text);
					}
					return;
				}
			}
		}

		public static string CreateCombinedDocument(TransformationInfo transformationInfo, string filepath, HttpRequest request) {
			XmlDocument doc = GetModuleDocument(filepath);
			// The mf_ext request parameter switches to external mode. The return URI is the
			// request URL without mf_ext and mf_dd. The value of mf_dd, if given, is carried over
			// as mf_d so the link returns to that page; otherwise mf_d is removed.
			string externalID = request.Params["mf_ext"];
			string returnURI = null;
			if (externalID != null) {
				returnURI = Util.RemoveUriParam(request.Url.ToString(), "mf_ext=");
				returnURI = Util.RemoveUriParam(returnURI, "mf_dd=");
				if (request.Params["mf_dd"] != null) {

					returnURI = Util.BuildUriBaseForTranslation(returnURI, "mf_d=") + "mf_d=" + request.Params["mf_dd"];
				}
				else {
					returnURI = Util.RemoveUriParam(returnURI, "mf_d=");
				}
			}

			using (StringWriter resultWriter = new StringWriter()) {
				XmlTextWriter xmlDocWriter = new XmlTextWriter(resultWriter);
				try {
					// All request parameters are passed along as the parameter object for assembly
					// modules.
					walk(doc, xmlDocWriter, request.Params, transformationInfo, externalID, returnURI);
				}
				finally {
					// Closing the writer flushes it before the StringWriter is read.
					xmlDocWriter.Close();
				}

				// GetAttribute returns an empty string when the attribute is missing, so a dump is
				// written only when the root names a directory.
				string path = doc.DocumentElement.GetAttribute("saveCombinedDocument");
				if (path.Length > 0) {
					logText(path, resultWriter.ToString());
				}
				return resultWriter.ToString();
			}
		}
	}
}
