/*
 * Runs menu values and localized text. EvalContext reads and writes a value through one of two
 * paths. Index -1 goes to a single ini entry, which may be chosen again from $ variables and may
 * be turned into localized text through Suffix. A non-negative index goes to the n-th ExprNode in
 * a chain that ParseInto fills with compiled expressions. Localization.LoadFile reads lang_*.Txt
 * files into LanguageEntry objects. An English pass runs first and fills Codes and DefaultTexts,
 * then the chosen language overwrites Texts, then mod files may add codes. BuildIndex must fill
 * CodeIndex before FindCode and GetText can look anything up. LoadLanguage resolves "[>CODE]"
 * references only after every file is loaded.
 */
using System;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu object that stays active only while crd (activate) is called every frame. Each Update consumes
/// the visible flag; a frame without a fresh crd deactivates the object.
/// </summary>
public class CMenuObject3d : MonoBehaviour
{
	public bool m_Visible;

	/// <summary>
	/// Marks the object wanted for this frame and returns true only when the component was disabled
	/// and had to be switched back on. It returns false when it was already running.
	/// </summary>
	public bool crd()
	{
		this.m_Visible = true;
		// The enabled state of the component is the only record of whether the object is shown,
		// because Update clears both enabled and active together.
		bool flag = !base.enabled;
		bool result;
		if (flag)
		{
			base.enabled = true;
			base.gameObject.SetActive(true);
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Consumes the flag once per frame. If crd was not called since the last Update, the object is
	/// hidden and the component disabled, so nothing runs until crd re-enables it.
	/// </summary>
	public void Update()
	{
		bool visible = this.m_Visible;
		if (visible)
		{
			this.m_Visible = false;
		}
		else
		{
			base.gameObject.SetActive(false);
			base.enabled = false;
		}
	}
}

/// <summary>
/// Named variable whose value is kept in an ini entry as a string. Reading an unset entry returns
/// the empty string.
/// </summary>
public class EntryVariable : IVariable
{
    public IniFile.IniEntry Entry = new IniFile.IniEntry();

    public string Value
    {
        get
        {
            return Entry.AsString(string.Empty, false);
        }
        set
        {
            Entry.SetValue(value);
        }
    }

    public override string ToString()
    {
        // An unnamed variable prints as "--null--" rather than an empty string.
        return Name ?? "--null--";
    }

    public void ClearValue()
    {
        // Goes through the Value setter first, so the entry gets an empty value before Entry.Reset
        // runs.
        Value = (Name = string.Empty);
        Entry.Reset();
    }
}

/// <summary>
/// Numeric counterpart of EntryVariable that keeps its value in a plain field with no ini entry
/// behind it.
/// </summary>
public class NumberVariable : IVariable
{
    public double Value;

    public override string ToString()
    {
        return Name ?? "--null--";
    }

    public void ResetValue()
    {
        Name = string.Empty;
        Value = 0.0;
    }
}
/// <summary>
/// One link in an EvalContext node chain. Data holds the compiled expression, and a null Data reads
/// as 0, 0f, 0, "0" and result kind hlv.
/// </summary>
public class ExprNode : ChainNode
{
    /// <summary>
    /// When a context is given, the first node becomes its RootNode and later nodes are attached
    /// after the tail of that chain. NodeCount is incremented, so the new node's index is NodeCount
    /// - 1.
    /// </summary>
    public static ExprNode Create(EvalContext a = null)
    {
        ExprNode node = new ExprNode();
        new ActionContext(ref MenuItem.FallbackContext, node);
        if (a != null)
        {
            if (a.NodeCount == 0)
            {
                a.RootNode = node;
            }
            else
            {
                node.AttachToTail(a.RootNode);
            }
            a.NodeCount++;
        }
        return node;
    }

    public void CopyFrom(ExprNode a)
    {
        this.Data = a.Data;
    }

    public ExpressionEvaluator.ResultKind GetValueType()
    {
        if (this.Data == null)
        {
            return ExpressionEvaluator.ResultKind.hlv;
        }
        return this.Data.GetResultType();
    }

    public double GetDouble()
    {
        if (this.Data == null)
        {
            return 0.0;
        }
        return this.Data.Evaluate();
    }

    public float GetFloat()
    {
        if (this.Data == null)
        {
            return 0f;
        }
        return (float)this.Data.Evaluate();
    }

    public int GetInt()
    {
        if (this.Data == null)
        {
            return 0;
        }
        return this.Data.EvaluateRounded();
    }

    /// <summary>
    /// Textual data is returned as is. Numeric data is formatted with double.ToString, so 2.5
    /// becomes "2.5" in the current culture.
    /// </summary>
    public string GetString(EvalContext a = null)
    {
        if (this.Data == null)
        {
            return "0";
        }
        if (this.Data.IsTextual())
        {
            return this.Data.GetText();
        }
        return this.Data.Evaluate().ToString();
    }

    /// <summary>
    /// Returns true only when Data exists and is textual, whatever that text says.
    /// EvalContext.IsEmpty returns this for node indexes.
    /// </summary>
    public virtual bool IsTrue()
    {
        return this.Data != null && this.Data.IsTextual();
    }

    /// <summary>
    /// Borrows the shared MenuItem.DefaultActionChain, overwriting its RootNode and NodeCount so
    /// this node is its only slot.
    /// </summary>
    public int Evaluate(string a, MenuItem b, Menu c = null)
    {
        EvalContext context = MenuItem.DefaultActionChain;
        context.RootNode = this;
        context.NodeCount = 1;
        // A start position of -2 makes ParseInto compile the whole string a into slot 0, which
        // replaces this.Data. Because ParseInto returns b unchanged on that path, the result here
        // is always -2.
        return context.ParseInto(a, -2, b, c, 0, false);
    }

    /// <summary>
    /// Writes through only when Data is a TableNode, a /section/key reference, by setting the value
    /// of its Lookup at index -1. For any other kind of data the call does nothing.
    /// </summary>
    public void SetFloat(float a)
    {
        ExpressionEvaluator.TableNode k = this.Data as ExpressionEvaluator.TableNode;
        if (k != null)
        {
            k.Lookup.SetDouble((double)a, -1);
        }
    }

    public void SetBool(bool a)
    {
        this.SetFloat(a ? 1f : 0f);
    }

    public void SetString(string a)
    {
        ExpressionEvaluator.TableNode k = this.Data as ExpressionEvaluator.TableNode;
        if (k != null)
        {
            k.Lookup.SetString(a, -1, false);
        }
    }

    public ExpressionEvaluator.ExpressionNode Data;
}

/// <summary>
/// Value accessor with two modes. Index -1 uses the ini entry Current, re-resolved from LeftVar and
/// RightVar before each read. Index 0 or more uses the ExprNode at that position, and -2 means
/// "append a new node".
/// </summary>
public class EvalContext : ChainNode
{
    /// <summary>
    /// Starts bound to the MenuItem.DefaultFormat sentinel. Every index -1 accessor asserts that
    /// Current has been moved off it.
    /// </summary>
    public EvalContext()
    {
        this.Current = MenuItem.DefaultFormat;
    }

    public EvalContext(IniFile.IniEntry a)
    {
        this.Current = a;
    }

    public EvalContext(string[] a, string b)
    {
        this.Parse(a, b);
    }

    /// <summary>
    /// The uint casts send every negative index other than -2, and every index of NodeCount or
    /// more, to the assertion. The method then falls back to RootNode.
    /// </summary>
    public ExprNode GetNode(int a)
    {
        if (a == -2)
        {
            return this.AddNode();
        }
        if ((uint)a >= (uint)this.NodeCount)
        {
            Assert.Check(false, string.Empty);
            return this.RootNode;
        }
        ExprNode node = this.RootNode;
        // Walks Next links from the root, so a = 2 returns root.Next.Next. The cost grows with the
        // index.
        while (a != 0)
        {
            node = (node.Next as ExprNode);
            a--;
        }
        return node;
    }

    /// <summary>
    /// A one-element array names a persistent variable and binds Current to that variable's entry.
    /// A two-element array names a section and key. The suffix b is stored for the localized read
    /// paths.
    /// </summary>
    public bool Parse(string[] a, string b = null)
    {
        this.Suffix = b;
        string text = a[0];
        if (a.Length == 1)
        {
            EntryVariable variable = Menu.FindPersistentVariable(text, false);
            if (variable != null)
            {
                this.Current = variable.Entry;

            }
            else
            {
                // An unknown variable name falls back to the first persistent variable, with a
                // warning. Both one-element cases return false.
                this.Current = Menu.PersistentVariables[0].Entry;

                UnityEngine.Debug.LogWarningFormat("Warning: unknown Variable '{0}' {1}\n", new object[]
                {
					text,
					MenuItem.DescribeCurrentItem()
                });

            }
            return false;
        }
        string text2 = a[1];
        // A section or key that begins with $ is a variable. It is remembered so ResolveVariables
        // can follow later changes to its value. If the lookup fails, the literal "$name" text is
        // used as the section or key.
        if (text[0] == '$')
        {
            this.LeftVar = Menu.FindPersistentVariable(text, false);
            if (this.LeftVar == null)
            {
                UnityEngine.Debug.LogWarningFormat("Warning: unknown Variable '{0}' {1}\n", new object[]
                {
					text,
					MenuItem.DescribeCurrentItem()
                });
            }
        }
        if (text2[0] == '$')
        {
            this.RightVar = Menu.FindPersistentVariable(text2, false);
            if (this.RightVar == null)
            {
                UnityEngine.Debug.LogWarningFormat("Warning: unknown Variable '{0}' {1}\n", new object[]
                {
					text2,
					MenuItem.DescribeCurrentItem()
                });
            }
        }
        if (this.LeftVar != null)
        {
            text = this.LeftVar.Value;
        }
        if (this.RightVar != null)
        {
            text2 = this.RightVar.Value;
        }
        // Uses the variables' current values, so "$A" holding "Audio" with key "Volume" binds to
        // Audio/Volume. A missing entry is created with 0.0.
        this.Current = CGameSys.GetOrCreateIniEntry(text, text2, 0.0);
        return true;
    }

    /// <summary>
    /// Rebuilds Current from the variables' present values. The part that is not a variable is kept
    /// from the existing entry's section name or key. Contexts without variables are left
    /// untouched.
    /// </summary>
    public void ResolveVariables()
    {
        if (this.LeftVar == null && this.RightVar == null)
        {
            return;
        }
        string text = (this.LeftVar != null) ? this.LeftVar.Value : this.Current.Section.Name;
        string text2 = (this.RightVar != null) ? this.RightVar.Value : this.Current.Key;
        Assert.Check(text != null, string.Empty);
        Assert.Check(text2 != null, string.Empty);
        // These fallbacks run only if the assertions above do not stop execution. They keep
        // GetOrCreateIniEntry from receiving null.
        if (text == null)
        {
            text = "Intern";
        }
        if (text2 == null)
        {
            text2 = "Bug";
        }
        this.Current = CGameSys.GetOrCreateIniEntry(MenuSystem.Identity(text), MenuSystem.Identity(text2), 0.0);
    }

    /// <summary>
    /// At index -1 there are three read modes. A null Suffix gives the entry's number. A non-empty
    /// Suffix builds a code from Suffix plus the entry as a two-digit integer and parses that
    /// code's localized text. An empty Suffix treats the entry's own string as the code.
    /// </summary>
    public double GetDouble(int a = -1)
    {
        if (a == -1)
        {
            Assert.Check(this.Current != MenuItem.DefaultFormat, string.Empty);
            this.ResolveVariables();
            if (this.Suffix == null)
            {
                return this.Current.AsDouble(false);
            }
            if (this.Suffix.Length > 0)
            {
                // For example, Suffix "Diff" and an entry value of 3 give the code "Diff03", and a
                // value of 123 gives "Diff123". GetText returns the code itself when it is
                // unknown, and ParseValue then parses that.
                return ExpressionEvaluator.ParseValue(Localization.GetText(this.Suffix + string.Format("{0:00}", this.Current.AsInt(true)), true, ExpressionEvaluator.LookupIndex));
            }

            return ExpressionEvaluator.ParseValue(Localization.GetText(this.Current.AsString(string.Empty, false), true, ExpressionEvaluator.LookupIndex));
        }
        else
        {
            // An out-of-range index quietly returns 0.0 here, so GetNode's assertion is never
            // reached.
            if ((uint)a >= (uint)this.NodeCount)
            {
                return 0.0;
            }
            return this.GetNode(a).GetDouble();
        }
    }

    /// <summary>
    /// At index -1 this ignores Suffix. It truncates the number, so 2.9 gives 2 and -2.9 gives -2,
    /// whereas node reads use EvaluateRounded.
    /// </summary>
    public int GetInt(int a = -1)
    {
        if (a == -1)
        {
            Assert.Check(this.Current != MenuItem.DefaultFormat, string.Empty);
            this.ResolveVariables();
            return (int)this.Current.AsDouble(false);
        }
        if ((uint)a >= (uint)this.NodeCount)
        {
            return 0;
        }
        return this.GetNode(a).GetInt();
    }

    public float GetFloat(int a = -1)
    {
        return (float)this.GetDouble(a);
    }

    /// <summary>
    /// Built on GetInt, so an entry holding 0.5 truncates to 0 and reads as false.
    /// </summary>
    public bool GetBool(int a = -1)
    {
        return this.GetInt(a) != 0;
    }

    /// <summary>
    /// At index -1 the number is stored in the entry, then a float copy is passed to
    /// MenuSystem.SetMenuValue, which loses double precision there.
    /// </summary>
    public void SetDouble(double a, int b = -1)
    {
        if (b == -1)
        {
            Assert.Check(this.Current != MenuItem.DefaultFormat, string.Empty);
            this.ResolveVariables();
            this.Current.SetNumber(a);
            float num = (float)a;
            MenuSystem.SetMenuValue(this.Current, null, num);
            return;
        }
        // On the node path an existing NumberNode is reused. Any other Data, such as a compiled
        // expression, is replaced with a constant, and b = -2 appends a new node.
        ExprNode node = this.GetNode(b);
        ExpressionEvaluator.NumberNode d = node.Data as ExpressionEvaluator.NumberNode;
        if (d == null)
        {
            node.Data = new ExpressionEvaluator.NumberNode(a);
            return;
        }
        d.Value = a;
    }

    public void SetBool(bool a, int b = -1)
    {
        this.SetDouble(a ? 1f : 0f, b);
    }

    /// <summary>
    /// Uses the same three Suffix modes as GetDouble but returns the text instead of parsing it.
    /// Node indexes outside the chain give the empty string.
    /// </summary>
    public string GetString(int a = -1)
    {
        if (a == -1)
        {
            Assert.Check(this.Current != MenuItem.DefaultFormat, string.Empty);
            this.ResolveVariables();
            if (this.Suffix == null)
            {
                return this.Current.AsString(string.Empty, false);
            }
            if (this.Suffix.Length > 0)
            {
                return Localization.GetText(this.Suffix + string.Format("{0:00}", this.Current.AsInt(true)), true, ExpressionEvaluator.LookupIndex);
            }
            return Localization.GetText(this.Current.AsString(string.Empty, false), true, ExpressionEvaluator.LookupIndex);
        }
        else
        {
            if ((uint)a >= (uint)this.NodeCount)
            {
                return string.Empty;
            }
            return this.GetNode(a).GetString(this);
        }
    }

    /// <summary>
    /// At index -1 the entry is written and MenuSystem.SetMenuValue receives the string with a 0
    /// number. Node indexes reuse an existing TextNode or replace Data with a new one.
    /// </summary>
    public void SetString(string a, int b = -1, bool c = false)
    {
        if (b == -1)
        {
            Assert.Check(this.Current != MenuItem.DefaultFormat, string.Empty);
            this.Current.SetValue(a);
            MenuSystem.SetMenuValue(this.Current, a, 0f);
            return;
        }
        ExprNode node = this.GetNode(b);
        ExpressionEvaluator.TextNode g = node.Data as ExpressionEvaluator.TextNode;
        if (g == null)
        {
            node.Data = new ExpressionEvaluator.TextNode(a);
            return;
        }
        g.Text = a;
    }

    /// <summary>
    /// Stores a localization key as a TextReferenceNode in a node slot. Index -1 is not allowed
    /// because the entry path has no place for a key.
    /// </summary>
    public void SetLocalizedText(string a, int b)
    {
        Assert.Check(b != -1, string.Empty);
        ExprNode node = this.GetNode(b);
        ExpressionEvaluator.TextReferenceNode l = node.Data as ExpressionEvaluator.TextReferenceNode;
        if (l == null)
        {
            node.Data = new ExpressionEvaluator.TextReferenceNode(a);
            return;
        }
        l.Key = a;
    }

    /// <summary>
    /// At index -1 this is true when the resolved entry has not been parsed. For a node it returns
    /// that node's IsTrue result.
    /// </summary>
    public bool IsEmpty(int a = -1)
    {
        if (a == -1)
        {
            this.ResolveVariables();
            return !this.Current.IsParsed();
        }
        return this.GetNode(a).IsTrue();
    }

    public ExprNode AddNode()
    {
        return ExprNode.Create(this);
    }

    /// <summary>
    /// Appends nodes until index a exists. With NodeCount 1 and a = 3, it adds three nodes and
    /// NodeCount becomes 4.
    /// </summary>
    public void EnsureNodes(int a)
    {
        while (this.NodeCount <= a)
        {
            this.AddNode();
        }
    }

    /// <summary>
    /// Compiles the whole string a into slot d, which by default is a new appended node. It returns
    /// -2 because no tokenizing takes place.
    /// </summary>
    public int EvaluateWith(string a, MenuItem b, Menu c = null, int d = -2)
    {
        return this.ParseInto(a, -2, b, c, d, false);
    }

    /// <summary>
    /// When b is -1 or more, b is a read position in a and one token is taken from there. With f
    /// set, an unquoted token runs up to '!'. When b is less than -1, the whole of a is compiled.
    /// </summary>
    public int ParseInto(string a, int b, MenuItem c, Menu d = null, int e = -2, bool f = false)
    {
        string text;
        if (b >= -1)
        {
            int num = b = Helpers.SkipBlanks(a, b);
            text = ((!f || Helpers.CharAt(a, b) == '"') ? Helpers.ReadToken(a, ref b, false, false) : Helpers.ReadUntil(a, ref b, false, '!'));
            // An empty token that is not an empty quoted string, or a token beginning with '!', is
            // a failure. It clears ParseOk and returns the token start without touching any node.
            if ((text.Length == 0 && Helpers.CharAt(a, num) != '"') || (text.Length > 0 && text[0] == '!'))
            {
                EvalContext.ParseOk = false;
                return num;
            }
        }
        else
        {
            text = a;
        }
        Assert.Check(e >= -2 && e < this.NodeCount, string.Empty);
        if (e != -2)
        {
            this.EnsureNodes(e);
        }
        // The slot is taken before the dispatch below, so e = -2 has already appended the node
        // that receives Data.
        ExprNode node = this.GetNode(e);
        EvalContext.ParseOk = true;
        if (e == -2)
        {
            e = this.NodeCount - 1;
        }
        char c2 = Helpers.CharAt(text, 0);
        // Text beginning with '{' is compiled as an expression.
        if (c2 == '{')
        {
            node.Data = ExpressionEvaluator.CompileExpression(text, null);
        }
        else if (c2 == '/')
        {
            // A '/' reference is passed through RewriteSettingReferences first, and if the result
            // is a '{' expression it is compiled instead.
            text = Helpers.RewriteSettingReferences(text);
            if (text[0] == '{')
            {
                node.Data = ExpressionEvaluator.CompileExpression(text, null);
            }
            else
            {
                // Otherwise the text after the first character is split on '/'. An unchanged
                // "/Audio/Volume" gives two parts and becomes a section/key TableNode, while any
                // other count warns and stores 0.
                string[] array = Helpers.SplitTrimmed(text.Substring(1), '/');
                if (array.Length != 2)
                {
                    UnityEngine.Debug.LogWarningFormat("Warning: wrong format for '{0}' {1}\n", new object[]
                    {
						text,
						MenuItem.DescribeCurrentItem()
                    });
                    EvalContext.ParseOk = false;
                    node.Data = new ExpressionEvaluator.NumberNode(0.0);
                }
                else
                {
                    node.Data = new ExpressionEvaluator.TableNode(array, (string)null);
                }
            }
        }
        else
        {
            // A space-free "$a$b" form is rewritten to "a : $b" before compiling. Text with a
            // space or only one '$' is compiled unchanged.
            if (c2 == '$' && text.IndexOf(' ') == -1)
            {
                int num2 = text.IndexOf('$', 1);
                if (num2 >= 0)
                {
                    text = text.Substring(1, num2 - 1) + " : " + text.Substring(num2);
				}
			}
			node.Data = ExpressionEvaluator.CompileExpression(text, null);
		}
		// Returns the position after the token so the caller can keep reading the same line, or -2
		// unchanged in whole-string mode.
		return b;
	}

	public EntryVariable LeftVar;

	public EntryVariable RightVar;

	/// <summary>
	/// Null means the raw entry value, empty means the entry holds a localization code, and
	/// non-empty is the prefix of a two-digit code.
	/// </summary>
	public string Suffix;

	public ExprNode RootNode;

	public int NodeCount;

	/// <summary>
	/// Index -1 accessors assert that this has been moved off the sentinel, by Parse, by the
	/// constructors or by ResolveVariables.
	/// </summary>
	public IniFile.IniEntry Current = MenuItem.DefaultFormat;

	/// <summary>
	/// Static and shared by every context. Each ParseInto call sets it, so callers must read it
	/// straight after their own call.
	/// </summary>
	public static bool ParseOk = false;

	/// <summary>Set by MenuItem.ParseCondition for the ShowIf / SelectableIf chains of an item.</summary>
	public EvalContext.ConditionKind Kind;

	public EvalContext.ConditionFlags Flags;

	public enum ConditionKind { None, ShowIf, SelectableIf }

	/// <summary>Or: combined with OR instead of AND; Not: result inverted (ShowIfNot...).</summary>
	[System.Flags]
	public enum ConditionFlags { Or = 1, Not = 2 }
}

/// <summary>
/// A text style that also carries its text, font, renderer name and renderer.
/// </summary>
public class TextSettings : TextStyle
{
    public TextSettings()
    {
        this.Text = string.Empty;
        this.RendererName = string.Empty;
    }

    public TextSettings(TextSettings a)
    {
        this.Text = string.Empty;
        this.RendererName = string.Empty;
        this.CopyFrom(a);
        // The source's LineHeight is treated as a multiplier of BaseSize, so 1.05 with BaseSize 32
        // becomes 33.6. Copying an already-scaled object again multiplies once more.
        this.LineHeight *= this.BaseSize;
        this.gkt = TextStyle.TextAlignment.icg;
        // This replaces the Renderer reference that CopyFrom copied, so the new object gets one
        // from Drawable.dif by name, or null when no name is set.
        this.Renderer = ((this.RendererName.Length > 0) ? Drawable.dif(this.RendererName, true, false) : null);
    }

    /// <summary>
    /// Clears the field after Release, so a second call does nothing.
    /// </summary>
    public void ReleaseRenderer()
    {
        if (this.Renderer != null)
        {
            this.Renderer.Release();
            this.Renderer = null;
        }
    }

    /// <summary>
    /// Renderer is copied by reference. Two objects copied this way hold the same Drawable, and
    /// releasing it through one affects the other.
    /// </summary>
    public void CopyFrom(TextSettings a)
    {
        base.CopyFrom(a);
        this.Text = a.Text;
        this.Font = a.Font;
        this.RendererName = a.RendererName;
        this.Renderer = a.Renderer;
    }

    /// <summary>
    /// Resets only the TextStyle defaults plus the font and strings. The Renderer reference is left
    /// as it is.
    /// </summary>
    public void ResetToDefaults()
    {
        this.ResetDefaults();
        this.Font = null;
        this.RendererName = (this.Text = string.Empty);
    }

    public BigText Font;

    public string Text;

    public string RendererName;

    public Drawable Renderer;
}

public partial class TextStyle : ChainNode
{
    public TextStyle()
    {
        this.ResetDefaults();
    }

    /// <summary>
    /// Copies every style field. Extra is copied into the existing FloatRect, so each style keeps
    /// its own instance.
    /// </summary>
    public void CopyFrom(TextStyle a)
    {
        this.gkt = a.gkt;
        this.ico = a.ico;
        this.BaseSize = a.BaseSize;
        this.LineHeight = a.LineHeight;
        this.Spacing = a.Spacing;
        this.MaxSize = a.MaxSize;
        this.MaxWidth = a.MaxWidth;
        this.gep = a.gep;
        this.ShadowColor = a.ShadowColor;
        this.TextColor = a.TextColor;
        this.OutlineColor = a.OutlineColor;
        this.icv = a.icv;
        this.icw = a.icw;
        this.icx = a.icx;
        this.Offset = a.Offset;
        
		this.Extra.CopyFrom(a.Extra);

		this.Enabled = a.Enabled;
        this.Shadowed = a.Shadowed;
    }

    /// <summary>
    /// Only the fields set here are reset. Colors, BaseSize, LineHeight, ico and icv through icx
    /// keep their current values.
    /// </summary>
    public void ResetDefaults()
    {
        this.Spacing = 0f;
        this.gkt = TextStyle.TextAlignment.icd;
        this.gep = 0;
        this.Offset = 0f;
        this.MaxSize = (float)2;
        this.Enabled = true;
        this.Shadowed = false;
        this.MaxWidth = 99999f;
    }

    public float ico;	// font width (BaseSize is the height)

    public float BaseSize;

    public float LineHeight;

    public float Spacing;

    public float MaxSize;

    public float MaxWidth;

    public Color ShadowColor;

    public Color TextColor;

    public Color OutlineColor;

    public float Offset;

    public FloatRect Extra = new FloatRect();

    public bool Enabled;

    public bool Shadowed;
}

/// <summary>
/// Base style of 32 units with white text and a black shadow. The constructor argument is not read
/// here.
/// </summary>
public class StyledText : TextStyle
{
    public StyledText(string a)
    {
        this.fyf = FontDefaults.hqe;
        this.TextColor = Color.white;
        this.ShadowColor = Color.black;
        this.gkt = TextStyle.TextAlignment.ice;
        this.icv = CustomGui.TextAlign.zs;
        this.icw = CustomGui.TextAlign.zs;
        this.ico = (float)32;
        this.BaseSize = (float)32;
        // Line height is 5% above the glyph height, 32 * 1.05 = 33.6.
        this.LineHeight = this.BaseSize * 1.05f;
        this.Spacing = (float)0;
        this.gep |= TextStyle.TextFlags.icl;
    }
}
public class BigText : StyledText
{
    public BigText(string a = "BigFont") : base(a)
    {
        this.Kerning = (float)0;
        this.gkt = TextStyle.TextAlignment.icg;
        this.icx = TextStyle.TextWrap.ich;
        // Clears the icl flag that the StyledText constructor just set.
        this.gep &= ~TextStyle.TextFlags.icl;
        if (a != null)
        {
            // If GetStyle throws for the requested name, a warning is logged and the "BigFont"
            // style is used instead. A null name leaves Style unset.
            try
            {
                this.Style = CustomGui.m_GuiSkin.GetStyle(a);
            }
            catch
            {
                Debug.LogWarningFormat("Can't find GuiStyle '{0}' for Font, so using default style '{1}'{2}", new object[]
                {
                    a,
                    "BigFont",
                    MenuItem.DescribeCurrentItem()
                });
                this.Style = CustomGui.m_GuiSkin.GetStyle("BigFont");
            }
        }
    }

    public void ReleaseRenderer()
    {
        if (this.Renderer != null)
        {
            this.Renderer.Release();
            this.Renderer = null;
        }
    }

    public const string DefaultStyleName = "BigFont";

    public float Kerning;

    public GUIStyle Style;

    public Drawable Renderer;
}

/// <summary>
/// One text code with two slots, 0 and 1, chosen by the alternate index. DefaultTexts holds the
/// English pass and Texts holds the active language.
/// </summary>
public class LanguageEntry : ChainNode
{
    public LanguageEntry()
    {
    }

    public void AllocateTexts()
    {
        this.Texts = new string[2];
        this.DefaultTexts = new string[2];
    }

    public void ClearTexts()
    {
        for (int i = 0; i < 2; i++)
        {
            this.Texts[i] = null;
        }
    }

    /// <summary>
    /// Shares the source's Texts array instead of copying it, so later writes to either object's
    /// slots are seen by both.
    /// </summary>
    public void Set(LanguageEntry a)
    {
        this.Code = a.Code;
        this.Texts = a.Texts;
        this.Modified = a.Modified;
    }

    /// <summary>
    /// Copies each default string back into Texts. The two arrays stay separate, so the active
    /// language falls back to English for every slot it does not overwrite.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < this.Texts.Length; i++)
        {
            this.Texts[i] = this.DefaultTexts[i];
        }
        this.Modified = false;
    }

    /// <summary>
    /// Replaces each "[&gt;CODE]" with that code's text in the same slot. For example, "Press
    /// [&gt;KEY] now" with KEY = "OK" becomes "Press OK now".
    /// </summary>
    public void ResolveReferences()
    {
        for (int i = 0; i < 2; i++)
        {
            string text = this.Texts[i];
            int num = text.IndexOf("[>");
            if (num < 0)
            {
                // Stops the whole loop, so slot 1 is not examined when slot 0 contains no
                // reference.
                break;
            }
            string text2 = string.Empty;
            int num2 = 0;
            LanguageEntry entry = null;
            for (; ; )
            {
                text2 += text.Substring(num2, num - num2);
                // A '[>' with no closing ']' logs a warning and keeps only the text before it, so
                // the rest of that string is dropped.
                num2 = ((num >= text.Length - 2) ? -1 : text.IndexOf(']', num + 2));
                if (num2 < 0)
                {
                    UnityEngine.Debug.LogWarningFormat("Found '[>' but not ']' in '{0}' (in Language file)", new object[]
                    {
                        text
                    });
                    break;
                }
                num += 2;
                string text3 = text.Substring(num, num2 - num);
                entry = Localization.FindCode(text3, true);
                text2 += ((entry != null) ? entry.Texts[i] : text3);
                num = text.IndexOf("[>", num2);
                num2++;
                if (num < 0)
                {
                    if (num2 < text.Length)
                    {
                        text2 += text.Substring(num2);
                    }
                    break;
                }
            }
            int index = i;
            if (entry != null)
            {
                // If the last referenced code holds the same string object in both slots, the
                // result is also written to slot 1. The loop then skips resolving slot 1
                // separately.
                while (i < 1 && object.ReferenceEquals(entry.Texts[i], entry.Texts[i + 1]))
                {
                    i++;
                    this.Texts[i] = text2;
                }
            }
            this.Texts[index] = text2;
        }
    }

    /// <summary>
    /// False selects slot 0 and true selects slot 1.
    /// </summary>
    public string GetText(bool a = false)
    {
        return this.Texts[a ? 1 : 0];
    }

    public const int LanguageCount = 2;

    public string Code;

    public string[] Texts;

    public string[] DefaultTexts;

    public bool Modified;

    /// <summary>
    /// Set when the code was written with an "_F" ending in the file, which is stripped before
    /// lookup.
    /// </summary>
    public bool HasFlagSuffix;
}

public class Localization
{
    /// <summary>
    /// Loads all files first and resolves "[&gt;" references afterwards, so references see the
    /// final text from every file. CurrentAlternate is only updated after loading finishes.
    /// </summary>
    public static void LoadLanguage(string a, string b, int c)
    {
        double num = Helpers.hld.cyw();
        Localization.LoadFile(a, b, c, false, false);
        for (int i = 0; i < Localization.Codes.Length; i++)
        {
            Localization.Codes[i].ResolveReferences();
        }
        if (Localization.ModCodes != null)
        {
            LanguageEntry entry = Localization.ModCodes.First as LanguageEntry;
            while (entry != null)
            {
                entry.ResolveReferences();
                entry = (entry.Next as LanguageEntry);
            }
        }
        Localization.CurrentAlternate = c;
        UnityEngine.Debug.Log(string.Concat(new object[]
        {
            "TotalParseLang ",
            Localization.Codes.Length,
            " codes = ",
            (Helpers.hld.cyw() - num).ToString("f1"),
            "ms\n"
        }));
        if (Localization.ModCodes != null && Localization.ModCodes.NodeCount > 0)
        {
            UnityEngine.Debug.Log("Modded ParseLang : " + Localization.ModCodes.NodeCount + " new codes");
        }
    }

    /// <summary>
    /// a is the folder, b the language, c the alternate slot, d the English defaults pass and e a
    /// mod file pass. A normal call loads English first whenever Codes is missing or the alternate
    /// has changed.
    /// </summary>
    public static void LoadFile(string a, string b, int c, bool d, bool e = false)
    {
        bool flag = Localization.Codes != null;
        if (!e)
        {
            if (!d && (!flag || c != Localization.CurrentAlternate))
            {
                Localization.LoadFile(a, "English", c, true, false);
            }
            // Asking for English only resets every code to its defaults, because the English pass
            // has already filled them.
            if (!d && string.Compare(b, "English", true) == 0)
            {
                for (int i = 0; i < Localization.Codes.Length; i++)
                {
                    Localization.Codes[i].Reset();
                }
                if (Localization.ModCodes != null)
                {
                    LanguageEntry entry = Localization.ModCodes.First as LanguageEntry;
                    while (entry != null)
                    {
                        entry.Reset();
                        entry = (entry.Next as LanguageEntry);
                    }
                }
                return;
            }
        }
        // For example, folder "Data" and language "German" read "Data/lang_German.Txt", and each
        // '\n' line is parsed on its own.
        string text = a + "/lang_" + b + ".Txt";
        string text2 = DataFile.ReadAllText(text, true);
        if (text2.Length == 0)
        {
            UnityEngine.Debug.LogWarning("Can't find language file '"+ text +"' ! (or it's empty)");
        }
        else
        {
            text2 = Helpers.CleanText(text2, true, true, true, true);
        }
        int num = -1;
        int num2 = 0;
        string[] array = (text2.Length > 0) ? text2.Split(new char[]
        {
            '\n'
        }) : new string[0];
        // In the English pass the array size comes from the first "#alternate" line. Lines before
        // it map to slots 1 to k, and slot 0 is kept for unknown codes.
        if (d)
        {
            int j = array.Length + 1;
            for (int k = 0; k < array.Length; k++)
            {
                string s = array[k];
                if (Helpers.StartsWithIgnoreCase(s, "#alternate"))
                {
                    j = k + 1;
                    if (flag)
                    {
                        // When Codes already exists, only the alternate section is read again, so
                        // scanning starts at the "#alternate" line.
                        num2 = k;
                    }
                    break;
                }
            }
            if (!flag)
            {
                Localization.Codes = ArrayFactory.CreateJlArray(j);
                for (int l = 0; l < j; l++)
                {
                    Localization.Codes[l].AllocateTexts();
                }
                // Slot 0 has the empty code and "Unknown Code!" defaults. FindCode returns it for
                // unknown codes.
                Localization.Codes[0].Code = string.Empty;
                for (int m = 0; m < 2; m++)
                {
                    Localization.Codes[0].DefaultTexts[m] = "Unknown Code!";
                }
            }
        }
        // Restores defaults before a language or reload pass, so codes missing from the file keep
        // their English text.
        if (!e && (!d || flag))
        {
            for (int n = 0; n < Localization.Codes.Length; n++)
            {
                Localization.Codes[n].Reset();
            }
            if (Localization.ModCodes != null)
            {
                LanguageEntry entry2 = Localization.ModCodes.First as LanguageEntry;
                while (entry2 != null)
                {
                    entry2.Reset();
                    entry2 = (entry2.Next as LanguageEntry);
                }
            }
        }
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        for (int num3 = num2; num3 < array.Length; num3++)
        {
            int num4 = 0;
            string text3 = array[num3].TrimEnd(new char[0]);
            string text4 = Helpers.ReadToken(text3, ref num4, true, false);
            // "#Alternate N" starts a section. Its lines apply only when N equals c, and a value
            // that fails to parse is treated as 1.
            if (string.Compare(text4, "#Alternate", true) == 0)
            {
                string text5 = Helpers.ReadToken(text3, ref num4, true, false);
                // In the English pass the index must exist before alternate lines look up codes by
                // name.
                if (d && num == -1)
                {
                    Localization.BuildIndex();
                }
                if (!int.TryParse(text5, out num))
                {
                    UnityEngine.Debug.LogWarningFormat("Warning: should have a number after '#Alternate' but got '{0}'", new object[]
                    {
                        text5
                    });
                    num = 1;
                }
            }
            else
            {
                if (num >= 0 && num != c)
                {
                    continue;
                }
                LanguageEntry entry3 = null;
                bool hasFlagSuffix = false;
                // "NAME_F" is stored under "NAME" with HasFlagSuffix set.
                if (Helpers.EndsWithExact(text4, "_F"))
                {
                    hasFlagSuffix = true;
                    text4 = text4.Substring(0, text4.Length - 2);
                }
                if (!d || e || num == c)
                {
                    // Language, alternate and mod lines look codes up by name. Base English lines
                    // instead map by line position to Codes[line + 1].
                    entry3 = Localization.FindCode(text4, false);
                    if (entry3 == null)
                    {
                        // In regular files an unknown code is warned about and skipped. In mod
                        // files a new entry is created and added to both the index and ModCodes.
                        if (!e || text4.Length <= 0)
                        {
                            UnityEngine.Debug.LogWarning(string.Concat(new string[]
                            {
							    "Cannot find code '",
							    text4,
							    "' on ",
							    (num == c) ? "alternate" : b,
							    " (InAlt = ",
							    num.ToString(),
							    ") ! (full line = ",
							    text3,
							    ")\n"
                            }));
                            continue;
                        }
                        entry3 = new LanguageEntry();
                        entry3.AllocateTexts();
                        entry3.Code = text4;
                        Localization.CodeIndex.Add(entry3.Code, entry3);
                        Localization.ModCodes.Add(entry3);
                    }
                }
                else
                {
                    entry3 = Localization.Codes[num3 + 1];
                }
                entry3.HasFlagSuffix = hasFlagSuffix;
                // Lines with an empty code, such as blank lines, set only HasFlagSuffix and store
                // no text.
                if (text4.Length > 0)
                {
                    if (d)
                    {
                        entry3.Code = text4;
                    }
                    num4 = Helpers.SkipBlanks(text3, num4);
                    string text6 = (num4 < 0) ? string.Empty : text3.Substring(num4);
                    // Escapes are decoded here. "\n" becomes a newline, "\\" a backslash, and "\"
                    // followed by decimal digits the character with that code, so "\65" becomes
                    // 'A'. Any other backslash is kept.
                    if (text6.IndexOf('\\') >= 0)
                    {
                        stringBuilder.Length = 0;
                        for (int num5 = 0; num5 < text6.Length; num5++)
                        {
                            bool flag2 = false;
                            char c2 = text6[num5];
                            char c3 = (num5 < text6.Length - 1) ? text6[num5 + 1] : '\0';
                            if (c2 == '\\')
                            {
                                flag2 = true;
                                if (c3 == 'n')
                                {
                                    stringBuilder.Append('\n');
                                    num5++;
                                }
                                else if (c3 == '\\')
                                {
                                    stringBuilder.Append('\\');
                                    num5++;
                                }
                                else if (c3 >= '0' && c3 <= '9')
                                {
                                    int num6 = 0;
                                    do
                                    {
                                        num5++;
                                        num6 *= 10;
                                        num6 += (int)(text6[num5] - '0');
                                    }
                                    while (num5 + 1 < text6.Length && text6[num5 + 1] >= '0' && text6[num5 + 1] <= '9');
                                    stringBuilder.Append((char)num6);
                                }
                                else
                                {
                                    flag2 = false;
                                }
                            }
                            if (!flag2)
                            {
                                stringBuilder.Append(c2);
                            }
                        }
                        text6 = stringBuilder.ToString();
                    }
                    // An empty text value falls back to the code name itself.
                    if (text6.Length == 0)
                    {
                        text6 = entry3.Code;
                    }
                    // A "[:x|y]" choice gives option x to slot 0 and option y to slot 1, so "Open
                    // [:door|gate]" becomes "Open door" and "Open gate".
                    int num7 = text6.IndexOf("[:");
                    for (int num8 = 0; num8 < 2; num8++)
                    {
                        string text7;
                        if (num7 >= 0)
                        {
                            int num9 = 0;
                            int num10 = num7;
                            text7 = string.Empty;
                            for (; ; )
                            {
                                text7 += text6.Substring(num9, num10 - num9);
                                num10 += 2;
                                int num11 = text6.IndexOf("]", num10);
                                for (int num12 = 0; num12 < num8; num12++)
                                {
                                    if (num10 <= 0)
                                    {
                                        break;
                                    }
                                    // When there are fewer options than the slot index, IndexOf
                                    // returns -1 and this becomes 0, so "[:only]" adds nothing to
                                    // slot 1.
                                    num10 = text6.IndexOf("|", num10, num11 - num10) + 1;
                                }
                                if (num10 > 0)
                                {
                                    int num13 = text6.IndexOf("|", num10, num11 - num10);
                                    if (num13 >= 0)
                                    {
                                        text7 += text6.Substring(num10, num13 - num10);
                                    }
                                    else
                                    {
                                        text7 += text6.Substring(num10, num11 - num10);
                                    }
                                }
                                num9 = num11 + 1;
                                num10 = text6.IndexOf("[:", num9);
                                if (num10 < 0)
                                {
                                    break;
                                }
                            }
                            text7 += text6.Substring(num9);
                        }
                        else
                        {
                            text7 = text6;
                        }
                        // The English pass fills DefaultTexts and every other pass fills Texts.
                        if (d)
                        {
                            entry3.DefaultTexts[num8] = text7;
                        }
                        else
                        {
                            entry3.Texts[num8] = text7;
                        }
                    }
                }
            }
        }
        // If the English file had no "#Alternate" section, the index has not been built yet and is
        // built here.
        if (d)
        {
            if (num == -1)
            {
                Localization.BuildIndex();
            }
        }
        else if (CGameSys.m_pDevMode.GetBool())
        {
            // In dev mode, lists codes whose Texts array is the same object as their DefaultTexts.
            for (int num14 = 0; num14 < Localization.Codes.Length; num14++)
            {
                if (object.ReferenceEquals(Localization.Codes[num14].Texts, Localization.Codes[num14].DefaultTexts))
                {
                    UnityEngine.Debug.Log("Info: TextCode '"+ Localization.Codes[num14].Code + "' is only in EnglishText\n");
                }
            }
            if (Localization.ModCodes != null)
            {
                LanguageEntry entry4 = Localization.ModCodes.First as LanguageEntry;
                while (entry4 != null)
                {
                    if (object.ReferenceEquals(entry4.Texts, entry4.DefaultTexts))
                    {
                        UnityEngine.Debug.Log("Info: Modded TextCode '"+ entry4.Code + "' is only in EnglishText\n");
                    }
                    entry4 = (entry4.Next as LanguageEntry);
                }
            }
        }
        // Looks for lang_<language>_Mod.Txt in each mod folder, from the last list item back to
        // the first. Later loads overwrite earlier ones, and e = true stops the nested calls from
        // searching mods again.
        if (!e && DataFile.ModFolderList != null)
        {
            b += "_Mod";
            string text8 = a + "/lang_" + b + ".Txt";

			WorkshopItem2 item = DataFile.ModFolderList.GetLast() as WorkshopItem2;
            while (item != null)
            {
				string fullPath = item.Path + text8;
                if (DataFile.FileExists(fullPath, false))
                {
                    if (Localization.ModCodes == null)
                    {
                        Localization.ModCodes = new ModList();
                    }
                    Localization.LoadFile(item.Path + a, b, c, d, true);
                }
                item = (item.Previous as WorkshopItem2);
            }
		}
    }

    /// <summary>
    /// Builds the index only once, and later calls return at once. A duplicated code is logged and
    /// the first entry with that code is kept.
    /// </summary>
    public static void BuildIndex()
    {
        if (Localization.CodeIndex != null)
        {
            return;
        }
        Localization.CodeIndex = new System.Collections.Generic.Dictionary<string, LanguageEntry>(Localization.Codes.Length);
        for (int i = 0; i < Localization.Codes.Length; i++)
        {
            try
            {
                Localization.CodeIndex.Add(Localization.Codes[i].Code, Localization.Codes[i]);
            }
            catch (Exception)
            {
                UnityEngine.Debug.LogError(string.Format("Code '{0}' is duplicated in Language file!", Localization.Codes[i].Code));
            }
        }
    }

    public static string GetTextAlt(string a, bool b, bool c)
    {
        return Localization.GetText(a, b, c ? 1 : 0);
    }

    /// <summary>
    /// An unknown code returns the code itself when b is true, and null otherwise. c must be slot 0
    /// or 1.
    /// </summary>
    public static string GetText(string a, bool b = true, int c = 0)
    {
        LanguageEntry entry = Localization.FindCode(a, false);
        if (entry != null)
        {
            return entry.Texts[c];
        }
        if (b)
        {
            return a;
        }
        return null;
    }

    /// <summary>
    /// With b true an unknown code logs a warning and returns the slot 0 placeholder, so callers
    /// never get null. With b false they get null.
    /// </summary>
    public static LanguageEntry FindCode(string a, bool b = true)
    {
        LanguageEntry result;
        if (Localization.CodeIndex.TryGetValue(a, out result))
        {
            return result;
        }
        if (b)
        {
            UnityEngine.Debug.LogWarningFormat("Unknown TextCode '{0}'{1}", new object[]
            {
                a,
                MenuItem.DescribeCurrentItem()
            });
            return Localization.Codes[0];
        }
        return null;
    }

    /// <summary>
    /// Indexed by line position in the English file plus one, with slot 0 as the unknown-code
    /// placeholder.
    /// </summary>
    internal static LanguageEntry[] Codes;

    private static ModList ModCodes;

    private static System.Collections.Generic.Dictionary<string, LanguageEntry> CodeIndex;

    /// <summary>
    /// Starts at -1, so the first LoadFile always runs the English pass. LoadLanguage sets it after
    /// each load.
    /// </summary>
    public static int CurrentAlternate = -1;
}
