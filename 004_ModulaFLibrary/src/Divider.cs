/*
 * Splits an interim XML document into pages by text length and keeps only the requested page in
 * the document. Divide detaches every top-level module whose layout is main and flattens single
 * XHTML div wrappers inside their bodies. The nested worker then groups the modules into pages,
 * copying a slice of an oversized module's list-like child into a new module when it can. Divide
 * re-appends the chosen page's modules, restores the primary module as hidden if it left with
 * another page, and prepends a page marker when there are two or more pages. Size is measured as
 * InnerText length, so markup does not count.
 */
using System;
using System.Xml;
using System.Collections;

namespace ModulaFLibrary {
	public class Divider {
		//*************************************************************************
		// モジュール、div要素はモジュールの単位で分割する
		//
		// １．XMLドキュメントの中から、"モジュール、div要素"を抜き出す
		// ２．"モジュール、div要素"を指定された数のXMLドキュメントで
		//		 等分出来るように分割して、（結果は配列に格納）
		// ３．XMLドキュメントに指定されたＮ番目の配列を、
		//		 最後のモジュールの後ろにいれる
		// ４．div要素を、XMLドキュメントに挿入する。
		//*************************************************************************

		//*************************
		// １
		static private XmlElement[] pickupMainModules(XmlDocument doc, XmlNamespaceManager nsmgr) {
			// Matches are collected into a list before any removal, so that detaching nodes does
			// not disturb enumeration of the query result. The detached elements still belong to
			// doc, in document order, so they can be appended again later.
			ArrayList list = new ArrayList();

			XmlNodeList nodeList = doc.SelectNodes("/it:modulafContent/it:module[@layout='main']", nsmgr);
			foreach(XmlNode node in nodeList) {
				list.Add((XmlElement)node);
			}
			foreach(XmlElement node in list) {
				node.ParentNode.RemoveChild(node);
			}
			return (XmlElement[])list.ToArray(typeof(XmlElement));
		}

		private static XmlElement[][] divideModules(XmlDocument doc, XmlElement[] modules, int sizeLimit, XmlNamespaceManager nsmgr) {
			dividePageWorker worker = new dividePageWorker(doc, modules, sizeLimit, nsmgr);

			return worker.Result;
		}


		/// <summary>
		/// A marker is written only when there are at least two pages. InsertAfter with a null
		/// reference puts it first under the root. number is 1-based: order 2 with size 5 gives
		/// number="3" all="5".
		/// </summary>
		private static void insertDivElement(XmlDocument doc, int order, int size, XmlNamespaceManager nsmgr) {
			if (size < 2) {
				return;
			}

			// ドキュメントに<it:div>を挿入する。
			XmlElement divNode = doc.CreateElement("it", "div", "http://www.sellavio.co.jp/xmlns/modulaf/interim");
			doc.DocumentElement.InsertAfter(divNode, null);
			divNode.SetAttribute("number", (order + 1).ToString());
			divNode.SetAttribute("all", size.ToString());
		}

		/// <summary>
		/// For each module, while its body has exactly one element child and that child is an XHTML
		/// div, the div's children are moved up into the body and the div is removed. The loop
		/// repeats, so body &gt; div &gt; div &gt; p becomes body &gt; p after two passes. Text
		/// nodes are not counted by "*", so a div with sibling text still counts as the only child.
		/// </summary>
		private static void xhtmlDivElementFixer(XmlElement[] modules, XmlNamespaceManager nsmgr) {
			XmlNodeList nodeList;
			XmlElement element;
			foreach(XmlElement module in modules) {
				while (true) {
					nodeList = module.SelectNodes("it:body/*", nsmgr);
					// <it:body> の第一子要素が指定されていない場合はそこでルート
					// になる<div>を見付けるのを断念／停止
					if (nodeList.Count != 1) {
						break;
					}
					element = (XmlElement)nodeList[0];
					if (element.LocalName != "div" || element.NamespaceURI != "http://www.w3.org/1999/xhtml") {
						break;
					}

					while (true) {
						if (element.ChildNodes.Count == 0) {
							break;
						}
						// AppendChild moves the current first child to the end of the body each
						// time, so the children keep their order and the inner loop ends once the
						// div is empty.
						element.ParentNode.AppendChild(element.ChildNodes[0]);
					}
					element.ParentNode.RemoveChild(element);
				}
			}
		}

		static public void Divide(XmlDocument doc, int sizeLimit, int order) {
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("it", "http://www.sellavio.co.jp/xmlns/modulaf/interim");
			nsmgr.AddNamespace(string.Empty, "http://www.w3.org/1999/xhtml");

			// The primary module is looked up before the main modules are detached. This keeps a
			// reference to it even if it is itself a main module that pickupMainModules removes.
			XmlElement primaryModule =(XmlElement)doc.SelectSingleNode("/it:modulafContent/it:module[@primary='true']", nsmgr);
			XmlElement[] modules = pickupMainModules(doc, nsmgr);
			xhtmlDivElementFixer(modules, nsmgr);

			XmlElement[][] result = divideModules(doc, modules, sizeLimit, nsmgr);

			// With no main modules there are no pages, so nothing is re-appended and no marker is
			// added.
			if (result.Length > 0) {
				// ここで order が範囲外に指定されていたら、いちばん最初のl paege を表示
				if (order < 0 || order >= result.Length) {
					order = 0;
				}

				// XMLドキュメントに指定されたＮ番目の配列を、最後のモジュールの後ろにいれる
				foreach(XmlElement module in result[order]) {
					doc.DocumentElement.AppendChild(module);
				}

				// The primary module is re-appended only if no element flagged primary is left in
				// the document, meaning the chosen page does not carry it. Its body and referList
				// children are then dropped, and it is marked hidden.
				if (primaryModule != null && doc.SelectSingleNode(
					"/it:modulafContent/it:module[@primary='true']", nsmgr) == null) {
					doc.DocumentElement.AppendChild(primaryModule);

					// The next sibling is read before a possible removal, because a removed node
					// no longer has siblings.
					XmlNode child = primaryModule.FirstChild;
					while (child != null) {
						XmlNode nextChild = child.NextSibling;
						// <it:body> <it: refferList>の要素を削除
						if (child.NamespaceURI == "http://www.sellavio.co.jp/xmlns/modulaf/interim") {
							if (child.LocalName == "body" || child.LocalName == "referList") {
								primaryModule.RemoveChild(child);
							}
						}
						child = nextChild;
					}
					// "layout=hidden"属性を付加
					primaryModule.SetAttribute("layout", "hidden");
				}
				// The corrected order is passed here, so the marker's number always names the page
				// actually shown.
				insertDivElement(doc, order, result.Length, nsmgr);
			}
		}

		//**************************************************************
		// 		権利部以外のパーツを考慮した分割

		class dividePageWorker {
			/// <summary>
			/// Holds one array of module elements per page, in page order.
			/// </summary>
			public readonly XmlElement[][] Result;
			private readonly ArrayList pageList = new ArrayList();

			//*************************
			// 簡単は分割プロセス
			private ArrayList fragmentList = new ArrayList();
			private readonly int sizeLimit;
			/// <summary>
			/// Starting size of each page before any module is added; the constructor sets it to 0.
			/// </summary>
			private readonly int temporaryOuterDocumentSize;
			/// <summary>
			/// Running InnerText length of the page currently being filled.
			/// </summary>
			private int size;

			private void resetFragment() {
				fragmentList.Clear();
				size = temporaryOuterDocumentSize;
			}

			private void addFragment(XmlElement module, int increaseSize) {
				fragmentList.Add(module);
				size += increaseSize;
			}

			/// <summary>
			/// Makes an empty element with the same name and cloned attributes; the old element's
			/// children are not copied.
			/// </summary>
			private XmlElement duplicateXmlElement(XmlElement oldElement) {
				XmlElement newElement = oldElement.OwnerDocument.CreateElement(oldElement.Prefix, oldElement.LocalName, oldElement.NamespaceURI);
				foreach(XmlAttribute attribute in oldElement.Attributes) {
					newElement.Attributes.Append((XmlAttribute)attribute.Clone());
				}

				return newElement;
			}

			/// <summary>
			/// Clones into newModule every child except the listed interim elements. The last
			/// listed element found is returned without being copied, and null is returned when
			/// there is none.
			/// </summary>
			private XmlElement findCountableElementAndCopyChilds(XmlElement newModule, XmlElement oldElement) {
				XmlElement result = null;
				foreach(XmlNode nextChild in oldElement.ChildNodes) {
					if (nextChild.NamespaceURI == "http://www.sellavio.co.jp/xmlns/modulaf/interim") {
						if (nextChild.LocalName == "body" ||
							nextChild.LocalName == "referList" ||
							nextChild.LocalName == "trackBackList" ||
							nextChild.LocalName == "trackBackURI" ||
							nextChild.LocalName == "peruList" ||
							nextChild.LocalName == "contentNavigation") {
							result = (XmlElement)nextChild;
							continue;
						}
					}
					newModule.AppendChild(nextChild.Clone());
				}

				return result;
			}

			/// <summary>
			/// Moves children from the front of the countable element, one at a time, into a fresh
			/// element of the same name under newModule. It returns false when the source becomes
			/// empty and true when the page size plus newModule's text exceeds the limit while
			/// children remain. At least one child is always moved, so the source must not be
			/// empty. Example: limit 2000, size 1500, 200-character paragraphs: after three moves
			/// 1500+600 &gt; 2000, so it returns true.
			/// </summary>
			private bool divideModuleSub(XmlElement newModule, XmlElement countableTargetElement) {
				XmlElement newCountableElement = countableTargetElement.OwnerDocument.CreateElement(countableTargetElement.Prefix, countableTargetElement.LocalName, countableTargetElement.NamespaceURI);
				newModule.AppendChild(newCountableElement);
				while (true) {
					XmlNode tempChild = countableTargetElement.ChildNodes[0];
					countableTargetElement.RemoveChild(tempChild);
					newCountableElement.AppendChild(tempChild);

					if (countableTargetElement.ChildNodes.Count == 0) {
						return false;
					}
					if (size + newModule.InnerText.Length > sizeLimit) {
						return true;
					}
				}
			}

			/// <summary>
			/// Stores a snapshot of the current fragment as a page and starts an empty one.
			/// </summary>
			private void addPage() {
				XmlElement[] fragment = (XmlElement[])fragmentList.ToArray(typeof(XmlElement));
				pageList.Add(fragment);
				resetFragment();
			}

			/// <summary>
			/// Each module is placed whole if it fits. Otherwise, slices of its countable child go
			/// into copies, one per page, until the original, now shorter, fits or is used up.
			/// Non-countable children such as a title are cloned into every copy. The final piece
			/// added is always the original element.
			/// </summary>
			public dividePageWorker(XmlDocument doc, XmlElement[] modules, int sizeLimit, XmlNamespaceManager nsmgr) {
				this.sizeLimit = sizeLimit;
				// 三個のmodule要素を持つドキュメントのinnerxml.Lengthは535である。
				// しかし、単なる<div>、<it:div>とその子要素の<module>を持つドキュメントは370ですので
				// 単なる文字の長さを計算するだけでは寸足らず、完全な結果は望めないことに注意して下さい。
				temporaryOuterDocumentSize = 0;
				resetFragment();
				foreach(XmlElement module in modules) {
					while (true) {
						// pageListにfragmentList つまりmoduleList を加える条件を
						// 最後にチェックしているのは、最後に権利部が登場して完成する場合
						// を想定しているからである。
						if (size >= sizeLimit) {
							// A page is closed only when it is already full, so a new module first
							// tries to fit on the current page.
							addPage();
						}

						// Only text length is counted; tags and attributes add nothing.
						int mustIncreaseSize = module.InnerText.Length;
						// はみ出さずにfragmentList（つまり、moduleList）に入る場合
						if (size + mustIncreaseSize < sizeLimit) {
							addFragment(module, mustIncreaseSize);
							break;
						}

						// はみ出る場合は<body> 内の要素の数を数える。<module>型の要素からbody型の要素を移
						// しそして、元の<module>と新しく作られた<module>も含めて、それらを
						// fragmentListに入れる。1つだけしかbody要素を持たないならこのプロセスは完了
						// するかもしれないが、body要素が以外を持つ場合<module>要素がX.Length> 限界線
						// を認めるまでプロセスを反復するべきである。
						XmlElement newModule = duplicateXmlElement(module);
						XmlElement countableElement = findCountableElementAndCopyChilds(newModule, module);
						// A module with no countable child, or one with at most one element in it,
						// cannot be split. It is added whole even if the page then exceeds the
						// limit.
						if (countableElement == null || countableElement.SelectNodes("*", nsmgr).Count <= 1) {
							addFragment(module, module.InnerText.Length);
							break;
						}
	
						bool result = divideModuleSub(newModule, countableElement);
						// A true result leaves size above the limit after this add, so the next
						// pass closes the page before measuring the module's remainder.
						addFragment(newModule, newModule.InnerText.Length);

						// False means the last slice emptied the original's countable child, so
						// this module is finished.
						if (!result) {
							break;
						}
					}
				}
				// Flushes the last, partly filled page.
				if (fragmentList.Count > 0) {
					addPage();
				}

				Result = (XmlElement[][])pageList.ToArray(typeof(XmlElement[]));
			}
		}
	}
}
