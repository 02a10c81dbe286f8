/*
 * Builds the MagML tree from the tokenizer's tokens. The root holds one LogicalLine per source
 * line. In a line, text becomes Text or NoCookText, and a markup "$$name parameter$$!" becomes an
 * InlineMarkup whose value is the name and whose one child is the parameter text. A line that holds
 * nothing but one markup becomes a BlockMarkup. A markup that is not closed on its line, a markup
 * opened inside another and a "$$!" with nothing open become ErrorText holding the source text.
 */
using System.Collections;
using System.Text;

namespace MagSiteLib
{
	/// <summary>MagMLの構文解析器</summary>
	public class MagParser
	{
		public readonly MagNode MagTree;

		public MagParser(MagTokenizer tokenizer)
		{
			ArrayList lines = new ArrayList();
			ArrayList tokens = new ArrayList();
			while (true)
			{
				MagToken token = tokenizer.GetNextToken();
				if (token.Type == EMagTokenType.EOF)
				{
					break;
				}
				if (token.Type == EMagTokenType.Newline)
				{
					lines.Add(parseLine(tokens));
					tokens = new ArrayList();
				}
				else
				{
					tokens.Add(token);
				}
			}
			if (tokens.Count > 0)
			{
				lines.Add(parseLine(tokens));
			}
			MagTree = new MagNode(EMagNodeType.Root, lines);
		}

		private static MagNode errorNode(string markupName, StringBuilder parameter)
		{
			return new MagNode(EMagNodeType.ErrorText, new ArrayList(), "$$" + markupName + " " + parameter.ToString());
		}

		private static MagNode parseLine(ArrayList tokens)
		{
			ArrayList children = new ArrayList();
			string markupName = null;
			StringBuilder parameter = new StringBuilder();
			foreach (MagToken token in tokens)
			{
				switch (token.Type)
				{
					case EMagTokenType.MarkupStart:
						if (markupName != null)
						{
							children.Add(errorNode(markupName, parameter));
						}
						markupName = token.Value;
						parameter.Length = 0;
						break;
					case EMagTokenType.MarkupEnd:
						if (markupName == null)
						{
							children.Add(new MagNode(EMagNodeType.ErrorText, new ArrayList(), "$$!"));
							break;
						}
						ArrayList markupChildren = new ArrayList();
						markupChildren.Add(new MagNode(EMagNodeType.Text, new ArrayList(), parameter.ToString()));
						children.Add(new MagNode(EMagNodeType.InlineMarkup, markupChildren, markupName));
						markupName = null;
						break;
					default:
						if (markupName != null)
						{
							parameter.Append(token.Value);
						}
						else
						{
							EMagNodeType type = (token.Type == EMagTokenType.NoCookText) ? EMagNodeType.NoCookText : EMagNodeType.Text;
							children.Add(new MagNode(type, new ArrayList(), token.Value));
						}
						break;
				}
			}
			if (markupName != null)
			{
				children.Add(errorNode(markupName, parameter));
			}

			if (children.Count == 1 && ((MagNode)children[0]).Type == EMagNodeType.InlineMarkup)
			{
				MagNode markup = (MagNode)children[0];
				children[0] = new MagNode(EMagNodeType.BlockMarkup, new ArrayList(markup.Children), markup.Value);
			}
			return new MagNode(EMagNodeType.LogicalLine, children);
		}
	}
}
