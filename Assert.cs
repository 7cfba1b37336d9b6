using System.Diagnostics;

public class Assert
{
  public static void IsTrue(bool exp, string aText="") { Check(exp, aText); }
  public static void Check(bool exp, string aText="")
  {
    if(!exp) 
    {
        // True captures file and line; without debug symbols they come back null and 0.
        StackTrace lSt = new StackTrace(true);
        StackFrame lSfLast = lSt.GetFrame(lSt.GetFrame(1).GetMethod().DeclaringType == typeof(Assert) ? 2 : 1);  // The frame where Assert2 was called
        string lText1 = "Filename: " + lSfLast.GetFileName()+" *** Method: "+lSfLast.GetMethod() +" *** Line: "+lSfLast.GetFileLineNumber();
        UnityEngine.Debug.LogWarning("Failed Assert: "+aText+"\n"+lText1);  
        // Only counted and logged; execution always continues.
        iNumAsserts++;
    }
  }
  
  static int iNumAsserts=0;
}
