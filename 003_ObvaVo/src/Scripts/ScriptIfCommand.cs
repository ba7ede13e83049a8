/*
 * Implements the script If element. CreateCommand checks that the left, op and right attributes
 * are present and that op is one of the accepted operators, then builds the command with two empty
 * branch lists. Run resolves each side through the script and decides whether both sides are
 * integers. It then compares them numerically with CompareInt or as text with CompareStrings. The
 * result picks CommandsTrue or CommandsFalse, which are run through RunCommands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.XPath;
using System.ComponentModel;

namespace ObvaVo.Scripts
{
	public class ScriptIfCommand : ScriptCommand
	{
		//Related xml element name
		public const string CommandName = "If";
		/// <summary>
		/// These are the element names of the two branch containers, as laid out in
		/// XmlElementTemplate.
		/// </summary>
		public const string CommandTrue = "IfTrue";
		public const string CommandFalse = "IfFalse";

		public const string AttributeLeft	= "left";
		public const string AttributeOp		= "op";
		public const string AttributeRight	= "right";

		public const string EnterTag = "<If left=\"1\"op=\"2\"right=\"3\" />";

		public string Left
		{
			get{ return (string)this.Attributes[AttributeLeft];}
			set{ this.Attributes[AttributeLeft] = value; }
		}
		public string Op
		{
			get{ return (string)this.Attributes[AttributeOp];}
			set{ this.Attributes[AttributeOp] = value; }
		}
		public string Right
		{
			get{ return (string)this.Attributes[AttributeRight];}
			set{ this.Attributes[AttributeRight] = value; }
		}

		public List<ScriptCommand> CommandsTrue { get; set; }
		public List<ScriptCommand> CommandsFalse { get; set; }

		static public ScriptIfCommand CreateCommand(XPathNavigator nav, ref int line, Script script)
		{
			//Parse Attributes
			string left = nav.GetAttribute(ScriptIfCommand.AttributeLeft, "");
			// An attribute that is absent or empty is rejected here, so a parsed command never
			// holds an empty left, op or right.
			if(left == null || left.Count() == 0)
				throw new ScriptException("If statement has no 'left=' attribute.");
			string op = nav.GetAttribute(ScriptIfCommand.AttributeOp, "");
			if(op == null || op.Count() == 0)
				throw new ScriptException("If statement has no 'op' attribute.");

			switch(op)
			{
			case "==":
			case "!=":
			case "gt":
			case "gte":
			case "lt":
			case "lte":
			case "co":
			// The accepted spelling of the negated contains operator includes the trailing colon,
			// so a plain "!co" falls to the default branch and throws.
			case "!co:":
			case "eq":
			case "!eq":
			case "ci":
			case "!ci":
			case "eqi":
			case "!eqi":
				break;
			default:
				throw new ScriptException(@"If statement has an invalid operand. Valid are:
										""=="":			(equal)
										""!="":			(not equal)
										""gt"":			(greater than)
										""gte"":		(greater than or equal)
										""lt"":			(less than)
										""lte"":		(less than or equal)
										""co"":			(contains)
										""!co:"":		(doesn't contains)
										""eq"":			(equals)
										""!eq"":		(doesn't equals)
										""ci"":			(contains ignore case)
										""!ci"":		(doesn't contains ignore case)
										""eqi"":		(equals ignore case)
										""!eqi"":		(doesn't equals ignore case)");
			}

			string right = nav.GetAttribute(ScriptIfCommand.AttributeRight, "");
			if(right == null || right.Count() == 0)
				throw new ScriptException("If statement has no 'right=' attribute.");
			// The operand texts are stored raw and are passed through Script.GetAttributeValue
			// again each time Run executes.
			ScriptIfCommand command = new ScriptIfCommand(line, script)
										{Left=left, Op=op, Right=right};
			return(command);
		}

		protected ScriptIfCommand(int line, Script script) : base(script, CommandName, line, "If xml element")
		{
			this.CommandsTrue = new List<ScriptCommand>();
			this.CommandsFalse = new List<ScriptCommand>();
		}

		public override void Run(BackgroundWorker worker)
		{
			// This resets per-run state so that a repeated run starts with an empty log. Success
			// stays false if any step below throws.
			this.BreakPending = false;
			this._log.Clear();
			this.Success = false;

            object left; 

            // Both operands are requested as typeof(object) with format "d#", so a bool, string,
            // int, short or byte can come back. These are the only types the checks below accept.
            left= this.Script.GetAttributeValue(0, ScriptIfCommand.CommandName, ScriptIfCommand.AttributeLeft, (string)this.Attributes[ScriptIfCommand.AttributeLeft], "d#", typeof(object), null);
			string op = (string)this.Script.GetAttributeValue(0, ScriptIfCommand.CommandName, ScriptIfCommand.AttributeOp, (string)this.Attributes[ScriptIfCommand.AttributeOp], "", typeof(string), null);
            object right;

            right = this.Script.GetAttributeValue(0, ScriptIfCommand.CommandName, ScriptIfCommand.AttributeRight, (string)this.Attributes[ScriptIfCommand.AttributeRight], "d#", typeof(object), null);

            bool isLeftInt = false;
            int iLeft=0;

            // A bool never counts as an integer, so it reaches the string comparison as "True" or
            // "False".
            if(left is bool)
            {
                isLeftInt = false;
            }
            else if(left is string)
            {
                // A string counts as an integer only if it parses in full. For example, "42" gives
                // 42, while "0x2A" or "4 2" stays text.
                isLeftInt = int.TryParse((string)left, out iLeft);
            }
            else if(left is int || left is Int16)
            {
                iLeft = Convert.ToInt32(left);
                isLeftInt = true;
            }
            else if(left is byte)
            {
                iLeft = (byte)left;
                isLeftInt = true;
            }
            else
            {
                throw new ScriptException("If statements only supports Integers and Strings (incompatible 'left=' attribute)");
            }

            
            bool isRightInt = false;
            int iRight=0;

            if(right is bool)
            {
                isRightInt = false;
            }
            else if(right is string)
            {
                isRightInt = int.TryParse((string)right, out iRight);
            }
            else if(right is int || right is Int16)
            {
                iRight = Convert.ToInt32(right);
                isRightInt = true;
            }
            else if (right is byte)
            {
                iRight = (byte)right;
                isRightInt = true;
            }
            else
            {
                throw new ScriptException("If statements only supports Integers and Strings (incompatible 'right=' attribute)");
            }
            

			bool result = false;
			
			// Both sides must be integers for a numeric comparison. Left "10" and right "9"
			// compare as numbers, so 10 gt 9 is true. Left "10" and right "abc" compare as text.
			if(isLeftInt && isRightInt != false)
			{
				result = this.CompareInt(iLeft, op, iRight);
				LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Comparison '{0} ({1} [0x{2}])' {3} '{4} ({5} [0x{6}])' is {7}",
								this.Left, iLeft, iLeft.ToString("X"), op, this.Right, iRight, iRight.ToString("X"), result);
			}
			else
			{
				result = this.CompareStrings(left.ToString(), op, right.ToString());
				LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "String Comparison '{0} ({1})' {2} '{3} ({4})' is {5} ",
								this.Left, left.ToString(), op, this.Right, right.ToString(), result);
			}

			// Only the chosen branch runs. If that branch list is empty, nothing runs and the If
			// still succeeds.
			this.RunCommands(result ? this.CommandsTrue : this.CommandsFalse, worker);

			this.Success = true;
		}
		
		/// <summary>
		/// The operator is lower-cased first, so "GT" works here. The ignore-case variants act like
		/// the plain ones, and co/ci test the decimal text, so 123 co 2 is true. An unknown
		/// operator gives false.
		/// </summary>
		private bool CompareInt(int left, string op, int right)
		{
			switch(op.ToLower())
			{
			case "eq":
			case "eqi":
			case "==":
				return(left == right);
			case "!eq":
			case "!eqi":
			case "!=":
				return(left != right);
			case "gt":
				return(left > right);
			case "gte":
				return(left >= right);
			case "lt":
				return(left < right);
			case "lte":
				return(left <= right);
			case "co":
			case "ci":
				return(left.ToString().Contains(right.ToString()));
			case "!co:":
			case "!ci":
				return(!left.ToString().Contains(right.ToString()));
			default:
				return false;
			}
		}
		/// <summary>
		/// The operator match is case-sensitive here, unlike in CompareInt. The ordering operators
		/// compare string lengths, not alphabetical order: "abc" gt "zz" is true because 3 &gt; 2.
		/// ci, !ci, eqi and !eqi ignore case using the invariant culture. An unknown operator
		/// returns false, which selects the false branch.
		/// </summary>
		private bool CompareStrings(string left, string op, string right)
		{
			switch(op)
			{
			case "==":
			case "eq":
				return(left == right);
			case "!=":
			case "!eq":
				return(left != right);
			case "gt":
				return(left.Count() > right.Count());
			case "gte":
				return(left.Count() >= right.Count());
			case "lt":
				return(left.Count() < right.Count());
			case "lte":
				return(left.Count() <= right.Count());
			case "co":
				return(left.Contains(right));
			case "!co:":
				return(!left.Contains(right));
			case "ci":
				return(left.Contains(right, StringComparison.InvariantCultureIgnoreCase));
			case "!ci":
				return(!left.Contains(right, StringComparison.InvariantCultureIgnoreCase));
			case "eqi":
				return(left.Equals(right, StringComparison.InvariantCultureIgnoreCase));
			case "!eqi":
				return(!left.Equals(right, StringComparison.InvariantCultureIgnoreCase));
			default:
				return false;
			}
		}

		#region Standard Strings
		/// <summary>
		/// This is the starting text for a new If element, with empty IfTrue and IfFalse containers
		/// to fill with child commands.
		/// </summary>
		static public string XmlElementTemplate = "<If left=\"(enter left name)\" op=\"==\" right=\"(enter right here)\">" + Environment.NewLine +
										"\t<IfTrue>" + Environment.NewLine +
										Environment.NewLine +
										"\t</IfTrue>" + Environment.NewLine +
										"\t<IfFalse>" + Environment.NewLine +
										Environment.NewLine +
										"\t</IfFalse>" + Environment.NewLine +
										"</If>" + Environment.NewLine;
		#endregion
	}
}
