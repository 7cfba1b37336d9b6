using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// The equation parser itself

public partial class ExpressionEvaluator
{
	/// <summary>
	/// Shared by every evaluation. EvaluateWithVariables sets it and it stays set after the call,
	/// so later calls without variables still see the last dictionary. When null, ParseValue reads
	/// every leaf as a number.
	/// </summary>
	public static Dictionary<string, double> Variables;
	
	/// <summary>
	/// The script needing evaluation
	/// </summary>
	static string StrScript;

	/// <summary>
	/// True while a script is compiled into an evaluation tree (functions are only supported there)
	/// </summary>
	static bool FunctionEnabled;

	static double valQuick;

    /// <summary>
    /// Passed as the index argument to Localization.GetText by TextReferenceNode.
    /// </summary>
    public static int LookupIndex = 0;
    /// <summary>
    /// Used for leaves starting with '{'. Evaluate and CompileExpression overwrite it on every call
    /// and fall back to Helpers.Settings.
    /// </summary>
    public static IniFile Resolver = null;
	
	#region Parse function and Tree building
    
    /// <summary>
    /// The symbolsOrder define the order of Operation
    /// For Pemdas, the order need to be: ^ / * - +
    /// </summary>
    static string[] symbolsOrder = new[] {":", ">=", "<=", ">", "<", "+", "-", "*", "/", "^" };

    /// <summary>An operator as its index in symbolsOrder.</summary>
    public enum OperatorKind { Concat, GreaterOrEqual, LessOrEqual, GreaterThan, LessThan, Add, Subtract, Multiply, Divide, Power }

    /// <summary>What a node is; hlv is an empty ExprNode (no data).</summary>
    public enum ResultKind { hlv, Constant, Symbol, Table, Binary, Function }
	
	/// <summary>
	/// One-element separator array reused for string.Split so no array is allocated per split. Each
	/// user sets it and splits at once, before recursing, so nested calls that overwrite it do no
	/// harm. symbolsOrder runs from loosest to tightest binding, and "&gt;=" and "&lt;=" come
	/// before "&gt;" and "&lt;" so they are split off before they can be cut in two.
	/// </summary>
	static readonly string[] splitFunctionByComma = new string[1];

	/// <summary>
	/// Nodes built while compiling. A "{{n" placeholder in the rewritten script refers to entry
	/// n-1, so entries must stay until CompileExpression takes the last one as root.
	/// </summary>
	static List<ExpressionNode> evalArray = new List<ExpressionNode>();
	
	public static double EvaluateWithVariables(string script, Dictionary<string, double> vars, IniFile resolver = null)
	{
		Variables = vars;
        Resolver = resolver ?? Helpers.Settings;
		return Evaluate(script, Resolver) ;
	}

	public static double Evaluate(string script, IniFile resolver = null)
	{
		// An empty script yields 0 without parsing; a null script throws here.
		if (script.Length == 0)
			return 0;
		
        Resolver = resolver ?? Helpers.Settings;
		
		// A plain number or a local menu variable skips the parser. TryParseDouble fills valQuick itself, so
		// the branch body is empty.
		if (MathUtil.TryParseDouble(script, out valQuick))
		{
		}
		else if (Menu.FindLocalVariable(script, false) is NumberVariable jh)
		{
			valQuick = jh.Value;
		}
		else
		{
			StrScript = script;
			// The return value is ignored. With FunctionEnabled false, the final EvalScriptTree
			// inside CreateEvalTree stores the result in valQuick.
			CreateEvalTree(script);
		}
		
		return valQuick;
	}
	
	/// <summary>
	/// Replaces every bracketed group with its value, then evaluates what is left. Returns the text
	/// spliced into the caller's script: the number as text when evaluating, or a "{{n" placeholder
	/// when compiling. "2*(3+4)" becomes "2*7", giving 14.
	/// </summary>
	private static string CreateEvalTree(string script)
	{
		int curPos = script.IndexOf('(', 0);

        //If we have found an opening bracket
        if (curPos >= 0)
        {
            int oldPos = 0;
            //We will build the new script without brackets
            System.Text.StringBuilder newScript = new System.Text.StringBuilder();

            //We continue as long as we still find brackets
            while (true)
            {
                //Appending to the new script the piece preceding the opening bracket
                if ((curPos - oldPos) > 0)
                    newScript.Append(script.Substring(oldPos, curPos - oldPos));

                //We start to try to find the closing bracket, so we move oldPosition to the position right after the opening bracket
                oldPos = curPos + 1;

                //The startingPos is at a position after the opening bracket
                //We will use curPos to find the closing bracket
                curPos = curPos + 1;

                //We create a counter for opening bracket we could find before the end of the closing bracket
                int nbOpeningBracket = 0;

                //We start an infinite loop, that we will need to exit manually
                while (true)
                {
                    //Incrementing curPos
                    char cur = script[oldPos++];

                    if (cur == '(')
                    {
                        //Ok, we've found an opening bracket so increment the counter
                        nbOpeningBracket++;
                    }
                    else if (cur == ')')
                    {
                        if (nbOpeningBracket > 0)
                        {
                            //We've found a closing bracket, because we had an opening one
                            nbOpeningBracket--;
                        }
                        else
                        {
                            string funcName = string.Empty;
                            // Finds the operator before the '(' so the text between it and the
                            // bracket is taken as a function name. Mathf.Max keeps the start from
                            // going below 0.
                            int indexBeforeArgs = Mathf.Max(0, Helpers.LastSymbolBefore(script, symbolsOrder, curPos - 1, out int nameLen));
                            int nameEnd = curPos - 1 - (indexBeforeArgs + nameLen);
                            funcName = script.Substring(indexBeforeArgs + nameLen, nameEnd).Trim();
                        	// The name was already copied into newScript with the text before the
                        	// bracket, so it is cut off again.
                        	newScript.Length -= nameEnd;

                            var str = script.Substring(curPos, oldPos - 1 - curPos);
                            if (funcName.Length > 0)
                            {
	                            if ( FunctionEnabled )
	                            {
		                            string[] args = SplitArguments(str);
		                            FunctionNode func = null;
		                            switch (funcName.ToLowerInvariant())
		                            {
			                            case "min": func = new MinNode(); break;
			                            case "max": func = new MaxNode(); break;
			                            case "lerp": func = new LerpNode(); break;
			                            case "clamp": func = new ClampNode(); break;
			                            case "floor": func = new FloorNode(); break;
			                            case "ceil": func = new CeilNode(); break;
		                            }
		                            if (func != null)
		                            {
			                            // Extra arguments are ignored and missing ones become
			                            // NumberNode(0).
			                            if (args.Length != func.Arguments.Length)
			                            	Debug.LogWarningFormat("Not correct number of params for Function '{0}' (Got {1} ; Needed = {2})", funcName, args.Length, func.Arguments.Length);
		                            	for (int i = 0 ; i < func.Arguments.Length ; i++)
		                            	{
				                            if ( i < args.Length )
				                            {
					                            CreateEvalTree(args[i]);
					                            // The argument's tree is the last node the recursive
					                            // call appended.
					                            func.Arguments[i] = evalArray[evalArray.Count - 1];
				                            }
				                            else
				                            {
					                            func.Arguments[i] = new NumberNode(0);
				                            }
		                            	}
			                            evalArray.Add(func);
			                            // Placeholders are 1-based: the node just stored at index
			                            // Count-1 is written as "{{Count", and CreateEvalFeuil
			                            // subtracts 1.
			                            newScript.Append("{{"+evalArray.Count);
		                            }
		                            else
		                            {
			                            Debug.LogWarningFormat("Unknown Function name '{0}' (from '{1}')", funcName, StrScript);
										newScript.Append('0');
		                            }
	                            }
	                            else
	                            {
		                            Debug.LogWarningFormat("Functions aren't supported in this script (Name '{0}', from '{1}')", funcName, StrScript);
		                            // Outside compilation a function call becomes 0 so the rest of
		                            // the script still evaluates.
		                            newScript.Append('0');
	                            }
                            }
                            else
                            {
                                // A plain group is replaced by its value. "2*(1-3)" turns into
                                // "2*-2", which the '-' handling in EvalScriptTree keeps together.
                                newScript.Append(CreateEvalTree(str));
	                            
                            }
                            break;
                        }
                    }

                    //If the end of the script is found, append what's left, and exit the loop
                    //Appending the ending
                    if (oldPos >= script.Length)
                    {
                        // Reached only when the closing bracket is missing; the rest of the script
                        // is taken as the group's contents.
                        if (oldPos - 1 - curPos > 0)
                            newScript.Append(CreateEvalTree(script.Substring(curPos, oldPos - 1 - curPos)));
                        break;
                    }
                }

                //Look for next opening bracket
                curPos = script.IndexOf('(', oldPos);

                //If none found, we exit the loop, but before appending te ending
                if ((curPos < 0))
                {
                    if (script.Length - oldPos > 0)
                        newScript.Append(script.Substring(oldPos, script.Length - oldPos));
                    break;
                }
            }

            script = newScript.ToString();
        }
		
		if ( FunctionEnabled )
		{
			// The outermost tree is appended last, which CompileExpression relies on to find the
			// root.
			evalArray.Add(CreateEvalTreeForScript(script));
			return "{{"+evalArray.Count;
		}
		
		valQuick = EvalScriptTree( script );
		return valQuick.ToString();
	}

	private static string[] SplitArguments(string str)
	{
		var parts = new List<string>();
		int depth = 0, start = 0;
		for (int i = 0; i < str.Length; i++)
		{
			char c = str[i];
			if (c == '(')
				depth++;
			else if (c == ')')
				depth--;
			else if (c == ',' && depth == 0)
			{
				parts.Add(str.Substring(start, i - start));
				start = i + 1;
			}
		}
		parts.Add(str.Substring(start));
		return parts.ToArray();
	}
	
	private static double EvalScriptTree(string script, int curTree = 0)
	{
		// Evaluates without building nodes. The script is split on one operator level and each
		// piece is evaluated at the next level. "^" is the last level, where pieces are read as
		// values.
		bool isAtTail = curTree == symbolsOrder.Length - 1;
	    // Only the symbol's first character is tested, so a level whose symbol cannot occur is
	    // skipped cheaply.
	    if (!isAtTail && script.IndexOf(symbolsOrder[curTree][0]) < 0)
		    return EvalScriptTree(script, curTree + 1);
        splitFunctionByComma[0] = symbolsOrder[curTree];
        string[] splitted = script.Split(splitFunctionByComma, StringSplitOptions.None);
		double result = 0;
		string var;
		
		for (int index = splitted.Length - 1; index >= 0; index--)
		{
			// Level 6 is "-". In "2*-3" the piece before the '-' is "2*". When EndsWithExact matches it
			// against a tighter operator, the pieces are joined back into "2*-3" and handled at
			// the "*" level.
			if ( curTree == 6 && index > 0 ) //On doit ici gérer le cas des nombres négatif pour ne pas les séparer (-1-3) <=> (-1) - (-3)
			{
				var temp = splitted[index - 1].Trim();
				for (int i = curTree + 1; i < symbolsOrder.Length; i++)
				{
					if ( (temp.Length == 0 && index > 1) || Helpers.EndsWithExact(temp, symbolsOrder[i]) )
					{
						index--;
						splitted[index] = splitted[index] + '-' + splitted[index + 1];
						break;
					}
				}
			}
			var = splitted[index].Trim();
			double value;
			// An empty piece counts as 0, so a leading "-3" evaluates as 0 - 3 = -3.
			if ( var.Length == 0 )
			{
				value = 0;
			}
			else if ( !isAtTail )//Si curTree n'est pas égal a la taille ( -1 ), wa vamos con la EvalScriptTree
			{
				value = EvalScriptTree(var, curTree + 1);
			}
			else
			{
				if ( Menu.FindLocalVariable(var, false) is NumberVariable jh)
	            {
					value = jh.Value;
	            }
	            else
	            {
		            // "Rd" draws a new random value in [0,1] each time.
		            if (var == "Rd")
			            value = UnityEngine.Random.value;
	            	else if (var[0] == '{' && Resolver != null)
		            	value = Resolver.GetDoubleByPath(var, 0);
			        else
		            	value = ParseValue(var);
	            }
			}
			
			if ( index == splitted.Length - 1 )
			{
				result = value;
			}
			else
			{
				// value is the piece to the left of result. "3>2" gives value 3, result 2, hence
				// 1.
				switch ((OperatorKind)curTree)
				{
					case OperatorKind.GreaterThan:
		                result = ((value > result))?1:0;
						break;
					case OperatorKind.GreaterOrEqual:
						result = ((value >= result))?1:0;
						break;
					case OperatorKind.LessThan:
		                result = ((value < result))?1:0;
						break;
					case OperatorKind.LessOrEqual:
		                result = ((value <= result))?1:0;
						break;
					case OperatorKind.Add:
		                result += value;
						break;
					case OperatorKind.Subtract:
		                // Pieces after the first are summed, then subtracted from the first:
		                // "10-3-2" gives 2+3 = 5, then 10-5 = 5.
		                if ( index > 0 )
                            result += value;
                        else
                            result = value - result;
						break;
					case OperatorKind.Multiply:
		                result *= value;
						break;
					case OperatorKind.Divide: //'/'
		                if ( index > 0 )
                            result *= value;
                        else
                            result = value / result;
						break;
					case OperatorKind.Power:
		                result = Math.Pow(value, result);
						break;
					case OperatorKind.Concat:
		                result += value;
						break;
				}
			}
		}
		
		return result;
	}

	/// <summary>
	/// Evalue une valeur simple : un nombre, ou une variable du dictionnaire
	/// </summary>
	public static double ParseValue(string var)
	{
		// Callers pass non-empty text; an empty string throws here.
		char first = var[0];
		// Without a variable dictionary every value, names included, goes through number parsing.
		if (first >= '0' && first <= '9' || first == '-' && var.Length > 1 && var[1] >= '0' && var[1] <= '9' || Variables == null)
		{
			if (var.Length > 1 && var[0] == '0' && var[1] == 'x')
			{
				uint u;
				if (!Helpers.TryParseHex(var, out u))
				{
					Debug.LogWarning("Eval: '"+var+"' can't be parsed as Int (from '"+StrScript+"')");
					return 0;
				}
				return u;
			}
			double d;
			if (!MathUtil.TryParseDouble(var, out d))
			{
				if (MenuSystem.FocusedMenu != null)
					Debug.LogWarningFormat("Warning: Variable '{0}' is not defined in Menu '{1}'\n", var, MenuSystem.FocusedMenu.Name);
				else
					Debug.LogWarning("Eval: '" + var + "' can't be parsed as Double (from '" + StrScript + "')");
				return 0;
			}
			return d;
		}
		double value;
		if (!Variables.TryGetValue(var, out value))
		{
			// Names flagged by MatchesAt with "TV_" give 0 without a warning.
			if ( !Helpers.MatchesAt(var, "TV_", 0) )
				Debug.LogWarning("Eval: Couldn't find '"+var+"' in dictionary (from '"+StrScript+"')");
			return 0;
		}
		return value;
	}

	/// <summary>
	/// Construit l'arbre d'evaluation d'un script, pour pouvoir le reevaluer ensuite sans le reparser
	/// </summary>
	public static ExpressionNode CompileExpression(string script, IniFile resolver = null)
	{
		// null gives null and "" an empty TextNode. A local variable's value is copied into a
		// NumberNode now, so later changes to it are not seen. Parsing state is static, so only
		// one compilation may run at a time.
		if (script == null)
			return null;
		if (script.Length == 0)
			return new TextNode(string.Empty);

		string lowerScript = script.ToLowerInvariant();
		if ( Menu.FindPersistentVariable(lowerScript, true) is EntryVariable dic )
			return new TableNode(dic.Entry);
		if ( Menu.FindLocalVariable(lowerScript, true) is NumberVariable jh )
			return new NumberNode(jh.Value);
		// A leading '$' is never read as a plain number.
		if (script[0] != '$' && MathUtil.TryParseDouble(script, out valQuick))
			return new NumberNode(valQuick);

		Resolver = resolver ?? Helpers.Settings;
		// Function calls are accepted only while this is set.
		FunctionEnabled = true;
		StrScript = script;
		CreateEvalTree(script);
		FunctionEnabled = false;

		if (evalArray.Count == 0)
		{
			Debug.LogWarningFormat("EvalTree of '{0}' didn't work ?!", script);
			return new NumberNode(0);
		}
		ExpressionNode root = evalArray[evalArray.Count - 1];
		// Cleared so the next compilation's placeholders start again at "{{1".
		evalArray.Clear();
		return root;
	}

	/// <summary>
	/// Constructeur d'evaluation, il va créer un objet ExpressionNode contenant les infos de calcul de l'expression
	/// pour le niveau d'operateur donné
	/// </summary>
	private static ExpressionNode CreateEvalTreeForScript(string script, int tree = 0)
	{
		// Text starting with '@', or flagged by MatchesAt with "http", is kept whole before splitting,
		// so '/' and ':' inside it are not read as operators.
		if (script[0] == '@')
			return new TextNode(script.Substring(1)); //url
		if ( Helpers.MatchesAt(script, "http", 0) )
			return new TextNode(script); //url

		splitFunctionByComma[0] = symbolsOrder[tree];
        string[] subtrees = script.Split(splitFunctionByComma, StringSplitOptions.None);
		return CreateEvalTreeForSubtrees(tree, subtrees);
	}

	/// <summary>
	/// Idem a CreateEvalTree, mais il retourne le token au lieux de l'affecter à valQuick
	/// </summary>
	private static ExpressionNode CreateEvalTreeForSubtrees(int tree, string[] subtrees, int index = -1)
	{
		// Builds a left-leaning chain: the last piece becomes Right and the rest recurse into
		// Left, so "10-3-2" becomes (10-3)-2.
		if ( index == -1 )
			index = subtrees.Length - 1;
		if ( tree == 6 && index > 0 ) //On doit ici gérer le cas des nombres négatif pour ne pas les séparer (-1-3) <=> (-1) - (-3)
		{
			var temp = subtrees[index - 1].Trim();
			for (int i = tree + 1; i < symbolsOrder.Length; i++)
			{
				if ( (temp.Length == 0 && index > 1) || Helpers.EndsWithExact(temp, symbolsOrder[i]) )
				{
					index--;
					subtrees[index] = subtrees[index] + '-' + subtrees[index + 1];
					break;
				}
			}
		}
		string var = subtrees[index].Trim();
		
		if ( var.Length == 0 )
			return new ExpressionNode();
		
		if (index == 0) //Si toutes les branches sont parcours, on evalue une feuille, sinon on continu a parcourir les branches
		{
			if (tree == symbolsOrder.Length - 1)
				return CreateEvalFeuil(var);
			return CreateEvalTreeForScript(var, tree + 1);
		}

		BinaryNode ev;
		switch ((OperatorKind)tree)
		{
			case OperatorKind.GreaterThan:
				ev = new GreaterThanNode();
				break;
			case OperatorKind.GreaterOrEqual:
				ev = new GreaterOrEqualNode();
				break;
			case OperatorKind.LessThan:
				ev = new LessThanNode();
				break;
			case OperatorKind.LessOrEqual:
				ev = new LessOrEqualNode();
				break;
			// Levels without their own case, Add among them, build an AddNode.
			default:
				ev = new AddNode();
				break;
			case OperatorKind.Subtract:
				ev = new SubtractNode();
				break;
			case OperatorKind.Multiply:
				ev = new MultiplyNode();
				break;
			case OperatorKind.Divide: //'/'
				ev = new DivideNode();
				break;
			case OperatorKind.Power:
				ev = new PowerNode();
				break;
			case OperatorKind.Concat:
				ev = new ConcatNode();
				break;
		}

		if ( tree < symbolsOrder.Length - 1 )
			ev.Right = CreateEvalTreeForScript(var, tree + 1);
		else
			ev.Right = CreateEvalFeuil(var);
		ev.Left = CreateEvalTreeForSubtrees(tree, subtrees, index - 1);

		// Folds a non-textual subtree into one NumberNode at compile time. Every node that does not override
		// GetResultType counts as Constant, TextNode included, so "-3" folds to a NumberNode.
		if ( !ev.IsTextual() && ev.Left.GetResultType() == ResultKind.Constant && ev.Right.GetResultType() == ResultKind.Constant )
			return new NumberNode(ev.Evaluate());
		return ev;
	}

	/// <summary>
	/// Idem a CreateEvalTree, mais il retourne le token au lieux de l'affecter à valQuick
	/// </summary>
	private static ExpressionNode CreateEvalFeuil(string var)
	{
		// Leaf order: persistent table, local number (copied now), "Rd", '{' references, numbers,
		// known variables, quoted text, then raw text.
		string lowerVar = var.ToLowerInvariant();
		if ( Menu.FindPersistentVariable(lowerVar, true) is EntryVariable dic )
		{
			return new TableNode(dic.Entry);
		}
		if ( Menu.FindLocalVariable(lowerVar, true) is NumberVariable jh )
        {
			return new NumberNode(jh.Value);
        }
		if ( var == "Rd" )
			return new RandomNode();
		if ( var[0] == '{' )
		{
			if (var.Length > 1 && var[1] == '{')
				return evalArray[int.Parse(var.Substring(2)) - 1];
            string idReference;
			string[] subReferences = Resolver.ParseKeyPath(var, out idReference);
			// Two or more path parts, or one starting with '$', read a settings value; a single
			// part is a translated text key.
			if ( subReferences.Length >= 2 || (subReferences.Length == 1 && subReferences[0][0] == '$') )
				return new TableNode(subReferences, idReference);
			else if ( subReferences.Length >= 1 )
				return new TextReferenceNode(subReferences[0]);
			Debug.LogWarning("No text within {} (from '"+StrScript+"')");
			return new TextNode(string.Empty);
		}
		if (var[0] >= '0' && var[0] <= '9' || var[0] == '-' && var.Length > 1 && var[1] >= '0' && var[1] <= '9')
		{
			if (var.Length > 1 && var[0] == '0' && var[1] == 'x')
			{
				if (!Helpers.TryParseHex(var, out uint u))
				{
					Debug.LogWarning("Eval: '"+var+"' can't be parsed as Int (from '"+StrScript+"')");
					return new NumberNode(0);
				}
				return new NumberNode(u);
			}
            if (!MathUtil.TryParseDouble(var, out double d))
            {
                Debug.LogWarning("Eval: '" + var + "' can't be parsed as Double (from '" + StrScript + "')");
	            return new NumberNode(0);
            }
            return new NumberNode(d);
		}
		else if (Variables != null && Variables.ContainsKey(var))
		{
			return new VariableNode(var);
		}
		else if ( var.Length > 1 && var[0] == '\"'  && var[var.Length-1] == '\"' )
		{
			return new TextNode(var.Substring(1, var.Length-2)); //url
		}
		return new TextNode(var);
	}
	
	#endregion
	
	#region Eval_tree_type
	
	/// <summary>
	/// Base node; also stands for an empty operand. Its number is its text parsed by TryParseDouble, else 0.
	/// </summary>
	public class ExpressionNode
	{
		public virtual double Evaluate()
		{
			double d;
			if (MathUtil.TryParseDouble(GetText(), out d))
				return d;
			return 0;
		}
		
		public float EvaluateFloat()
		{
			return (float)Evaluate();
		}

		public virtual string GetText()
		{
			return string.Empty;
		}

		public virtual bool IsTextual()
		{
			return false;
		}

		public virtual void Refresh() { }

        public double EvaluateWithVariables(Dictionary<string, double> variables, IniFile resolver = null)
        {
	        Variables = variables;
	        Resolver = resolver ?? Helpers.Settings;
            return Evaluate();
        }

        public int EvaluateToInt()
        {
            double d = Evaluate();
            // Above 2^24 = 16777216 a float no longer holds every integer, so large values are
            // rounded in double. The uint step wraps values up to 4294967295 into negative ints:
            // 4294967295 gives -1.
            if (d > 16777216)
            {
                uint u = (uint)Math.Round(d);
                return (int)u;
            }
            if (d < -16777216)
            {
                return (int)Math.Round(d);
            }
            // Mathf.RoundToInt sends halves to the even neighbour: 2.5 gives 2.
            return Mathf.RoundToInt((float)d);
        }

        public int EvaluateRounded()
        {
            // Goes through float, so beyond ±16777216 the result can be off by the float step.
            return Mathf.RoundToInt((float)Evaluate());
        }

        public int EvaluateRoundedWith(Dictionary<string, double> variables, IniFile resolver = null)
        {
            return Mathf.RoundToInt((float)EvaluateWithVariables(variables, resolver));
        }

		public virtual ResultKind GetResultType()
		{
			return ResultKind.Constant;
		}

		public virtual bool ContainsVariable(string name)
		{
			return false;
		}

		public virtual void Invert() { }
	}

	public class NumberNode : ExpressionNode
	{
		public double Value;
		
		public NumberNode(double v = 0)
		{
			Value = v;
		}

		public override string GetText()
		{
			return Value.ToString();
		}

		public override double Evaluate()
		{
			return Value;
		}

		public override void Invert()
		{
			Value = -Value;
		}
	}
	public class ColorNode : ExpressionNode
	{
		public Color Value;

		public ColorNode(Color v)
		{
			Value = v;
		}

		public override string GetText()
		{
			return Value.ToString();
		}
	}
	public class ObjectNode : ExpressionNode
	{
		public object Payload;

		public ObjectNode(object v)
		{
			Payload = v;
		}

		public override string GetText()
		{
			return Payload.ToString();
		}
	}

	public class TextNode : ExpressionNode
	{
		public string Text;

		public TextNode(string v)
		{
			Text = v;
		}

		public override string GetText()
		{
			return Text;
		}

		public override double Evaluate()
		{
			return 0;
		}

		public override void Invert()
		{
			Debug.LogError("Can't Invert this value");
		}

		public override bool IsTextual()
		{
			return true;
		}
	}

	/// <summary>
	/// Results that can change between evaluations, so never folded at compile time.
	/// </summary>
	public class SymbolNode : ExpressionNode
	{
		public override ResultKind GetResultType()
		{
			return ResultKind.Symbol;
		}
	}

	public class VariableNode : SymbolNode
	{
		public string VariableName;

		public VariableNode(string n)
		{
			VariableName = n;
		}

		public override double Evaluate()
		{
			// A missing name or dictionary gives 0; names flagged by MatchesAt with "TV_" log nothing.
			if (Variables == null || !Variables.TryGetValue(VariableName, out double d))
			{
				if ( !Helpers.MatchesAt(VariableName, "TV_", 0) )
					Debug.LogWarning("Eval: Couldn't find '"+VariableName+"' in dictionary");
				return 0;
			}
			return d;
		}

		public override string GetText()
		{
			double d;
			if (Variables == null || !Variables.TryGetValue(VariableName, out d))
				return VariableName;
			return d.ToString();
		}

		public override bool ContainsVariable(string name)
		{
			return name == VariableName;
		}
	}
	
	public class RandomNode : SymbolNode
	{
		public RandomNode()
		{ }

		public override double Evaluate()
		{
			return UnityEngine.Random.value;
		}
	}
	
	public class TableNode : SymbolNode
	{
		public EvalContext Lookup;		

		public TableNode(string[] n, string def = null)
		{
			Lookup = new EvalContext(n, def);
		}
		
		public TableNode(IniFile.IniEntry entry)
		{
			Lookup = new EvalContext(entry);
		}

		public override ResultKind GetResultType()
		{
			return ResultKind.Table;
		}

		public override double Evaluate()
		{
			return Lookup.GetDouble(-1);
		}

		public override string GetText()
		{
			return Lookup.GetString(-1);
		}

		public override void Invert()
		{
			Debug.LogError("Can't Invert this value");
		}

		public override bool IsTextual()
		{
			// Resolves variables first so IsParsed is checked on the current entry.
			Lookup.ResolveVariables();
			return !Lookup.Current.IsParsed();
		}
		
		public override void Refresh()
		{
			// Re-fetches the entry by section name and key, with the current value as default.
			// Entries without a section are kept.
			if ( Lookup.Current.Section != null )
				Lookup.Current = CGameSys.GetOrCreateIniEntry(Lookup.Current.Section.Name, Lookup.Current.Key, Lookup.GetDouble(-1));
		}
	}

	public class TextReferenceNode : SymbolNode
	{
		public string Key;

		public TextReferenceNode(string n)
		{
			Key = n;
		}

		public override double Evaluate()
		{
			// The translated text goes through ParseValue and gives 0 when it is not a number.
			return ParseValue(Localization.GetText(Key, true, LookupIndex));
		}

		public override string GetText()
		{
			return Localization.GetText(Key, true, LookupIndex);
		}

		public override void Invert()
		{
			Debug.LogError("Can't Invert this value");
		}

		public override bool IsTextual()
		{
			return true;
		}
	}
	
	public class BinaryNode : ExpressionNode
	{
		public ExpressionNode Left;
		public ExpressionNode Right; //"1" in "4-1"

		public override ResultKind GetResultType()
		{
			return ResultKind.Binary;
		}

		public override bool ContainsVariable(string name)
		{
			return Left.ContainsVariable(name) || Right.ContainsVariable(name);
		}

		public override void Refresh()
		{
			Left.Refresh();
			Right.Refresh();
		}

		/// <summary>
		/// Non-text binary nodes show their number.
		/// </summary>
		public override string GetText()
		{
			return Evaluate().ToString();
		}
	}

	public class AddNode : BinaryNode
	{
		public override double Evaluate()
		{
			return Left.Evaluate() + Right.Evaluate();
		}
	}

	public class GreaterThanNode : BinaryNode
	{
		public override double Evaluate()
		{
			return Left.Evaluate() > Right.Evaluate() ? 1 : 0;
		}
	}

	public class GreaterOrEqualNode : BinaryNode
	{
		public override double Evaluate()
		{
			return Left.Evaluate() >= Right.Evaluate() ? 1 : 0;
		}
	}

	public class LessThanNode : BinaryNode
	{
		public override double Evaluate()
		{
			return Left.Evaluate() < Right.Evaluate() ? 1 : 0;
		}
	}

	public class LessOrEqualNode : BinaryNode
	{
		public override double Evaluate()
		{
			return Left.Evaluate() <= Right.Evaluate() ? 1 : 0;
		}
	}

	public class SubtractNode : BinaryNode
	{
		public override double Evaluate()
		{
			return Left.Evaluate() - Right.Evaluate();
		}
	}

	public class MultiplyNode : BinaryNode
	{
		public override double Evaluate()
		{
			return Left.Evaluate() * Right.Evaluate();
		}
	}

	public class DivideNode : BinaryNode
	{
		public override double Evaluate()
		{
			return Left.Evaluate() / Right.Evaluate();
		}
	}

	public class PowerNode : BinaryNode
	{
		public override double Evaluate()
		{
			return Math.Pow(Left.Evaluate(), Right.Evaluate());
		}
	}

	public class ConcatNode : BinaryNode
	{
		public override bool IsTextual()
		{
			return true;
		}

		public override string GetText()
		{
			return Left.GetText() + Right.GetText();
		}
	}

	public class FunctionNode : ExpressionNode
	{
		public ExpressionNode[] Arguments;

		public void ResizeArguments(int count)
		{
			Arguments = new ExpressionNode[count];
		}

		public override ResultKind GetResultType()
		{
			return ResultKind.Function;
		}

		public override bool ContainsVariable(string name)
		{
			for ( int i = 0 ; i < Arguments.Length ; i++ )
			{
				if ( Arguments[i].ContainsVariable(name) )
					return true;
			}
			return false;
		}
	}
	
	public class MinNode : FunctionNode
	{
		public MinNode()
		{
			ResizeArguments(2);
		}

		public override double Evaluate()
		{
			double d0 = Arguments[0].Evaluate();
			double d1 = Arguments[1].Evaluate();
			return d0 < d1 ? d0 : d1;
		}
	}
	/// <summary>
	/// Reuses the two-slot constructor of MinNode.
	/// </summary>
	public class MaxNode : MinNode
	{
		public override double Evaluate()
		{
			double d0 = Arguments[0].Evaluate();
			double d1 = Arguments[1].Evaluate();
			return d0 > d1 ? d0 : d1;
		}
	}
	public class LerpNode : FunctionNode
	{
		public LerpNode()
		{
			ResizeArguments(3);
		}

		public override double Evaluate()
		{
			double d0 = Arguments[0].Evaluate();
			double d1 = Arguments[1].Evaluate();
			double d2 = Arguments[2].Evaluate();
			// Not clamped: lerp(0,10,2) gives 20.
			return d0 * (1 - d2) + d1 * d2;
		}
	}
	public class ClampNode : FunctionNode
	{
		public ClampNode()
		{
			ResizeArguments(3);
		}

		public override double Evaluate()
		{
			double d0 = Arguments[0].Evaluate();
			double d1 = Arguments[1].Evaluate();
			double d2 = Arguments[2].Evaluate();
			// The lower bound is tested first, so with crossed bounds clamp(5,10,0) gives 10.
			if ( d0 < d1 )
				return d1;
			else if ( d0 > d2 )
				return d2;
			return d0;
		}
	}
	public class FloorNode : FunctionNode
	{
		public FloorNode()
		{
			ResizeArguments(1);
		}

		public override double Evaluate()
		{
			// Computed in float: floor(16777217) gives 16777216.
			return Mathf.Floor(Arguments[0].EvaluateFloat());
		}
	}
	public class CeilNode : FunctionNode
	{
		public CeilNode()
		{
			ResizeArguments(1);
		}

		public override double Evaluate()
		{
			return Mathf.Ceil(Arguments[0].EvaluateFloat());
		}
	}
	#endregion
}
