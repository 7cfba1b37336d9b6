/*
 * Wraps a StringBuilder with operators that append in place: each + changes the left operand and
 * returns that same object, so a + b alters a.
 */
using System.Text;

public class TextBuilder
{
	public System.Text.StringBuilder
		Builder	;
	public TextBuilder()
	{
		Builder	= new System.Text.StringBuilder();
	}
	public TextBuilder( int _Capacity )
	{
		Builder	= new System.Text.StringBuilder( _Capacity );
	}
	public int Length
	{
		get { return Builder.Length; }
		set { Builder.Length = value; }
	}
	public static TextBuilder operator + (TextBuilder a, TextBuilder b)
	{
		a.Builder.Append( b );
		return a;
	}
	public static TextBuilder operator + (TextBuilder a, string b)
	{
		a.Builder.Append( b );
		return a;
	}
	public static TextBuilder operator + (TextBuilder a, int b)
	{
		a.Builder.Append( b );
		return a;
	}
	public static TextBuilder operator + (TextBuilder a, char b)
	{
		a.Builder.Append( b );
		return a;
	}
	/// <summary>
	/// Repeats the current text so it appears b times in total, e.g. "ab" * 3 gives "ababab"; a b
	/// of 1 or less leaves it unchanged.
	/// </summary>
	public static TextBuilder operator * (TextBuilder a, int b)
	{
		if( a.Builder.Capacity < a.Length * b )
			a.Builder.Capacity	= a.Length * b;
		string	s	= a.ToString();
		for( int i=0; i<b-1; i++ )
			a.Builder.Append( s );
		return a;
	}
	public override string ToString()
	{
		return Builder.ToString();
	}
}
